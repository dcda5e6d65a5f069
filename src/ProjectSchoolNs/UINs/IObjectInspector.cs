/*
 * Inspector for an untyped target, with show and hide hooks and a close callback.
 */
using System;

namespace ProjectSchoolNs.UINs
{
    public interface IObjectInspector
    {
        void SetTarget(object target);

        void OnShow();
        void OnHide();
        void SetCloseCallback(Action onClickClose);
    }
}
