/*
 * Produces the school exam result text for the latest exam record: it loads the examination
 * config, takes the ExamAssess from the module's ExamResultRecord and asks the config for the
 * matching text, or yields null when either the record or the config is missing.
 */
using ProjectSchoolNs.ExamNs;
using XNode;
using FrameworkNs;
using static ProjectSchoolNs.ExamNs.ExamAssess;

namespace MathfGraph
{
    public class GetExamResultText : ValueGetNodeBase
    {
        public string outText;

        
        ExaminationModuleConfig examinationModuleConfig;
        ExamAssess examAssess;

        protected override object OnGetValue(NodePort port)
        {
            examinationModuleConfig = Framework.ConfigMgr.GetConfig<ExaminationModuleConfig>();

            // With no exam record there is no assessment to describe, so null is returned before
            // ExamAssess is read.
            if (Module<ExaminationModule>.Instance.ExamResultRecord == null) return null; 

          
                examAssess= Module<ExaminationModule>.Instance.ExamResultRecord.ExamAssess;


                if(examinationModuleConfig != null)
                {
                    return examinationModuleConfig.GetSchoolExamResultText(examAssess);
                }
            

            return null;
        }
    }

}
