/*
 * Tree element that shows the element at a given string path.
 */
namespace ProjectSchoolNs.UINs
{
    public interface IUITreeElement
    {
        void ShowElement(string path);
    }
}
