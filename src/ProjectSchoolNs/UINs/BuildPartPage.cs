/*
 * Base leaf page for a build tab: no search, no help and never displayed; its search and help
 * calls do nothing until overridden.
 */
namespace ProjectSchoolNs.UINs;

public class BuildPartPage : CommonTabPage, ISearchable, IHelpable
{
    public virtual bool AllowSearch => false;
    public virtual bool AllowHelp => false;

    public virtual bool NeedDisplay()
    {
        return false;
    }
    public virtual void SetSearchString(string searchString, bool notifyUpdate = true)
    {
    }

    public virtual void Help()
    {

    }
}
