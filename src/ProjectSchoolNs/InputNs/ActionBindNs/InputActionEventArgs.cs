/*
 * Base event data with a one-way flag: once Use is called, IsUsed stays true.
 */
namespace ProjectSchoolNs.InputNs.ActionBindNs
{
    public class InputActionEventArgs
    {
        /// <summary>
        /// 用于标记是否已经被使用
        /// </summary>
        private bool isUsed;

        public bool IsUsed => this.isUsed;

        public void Use()
        {
            isUsed = true;
        }
    }
}
