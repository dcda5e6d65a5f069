/*
 * OtherForceInspector subtype with no behaviour of its own; its constructor only calls the base
 * one.
 */
using ProjectSchoolNs.OtherForcesNs;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkipSchoolPointInspector : OtherForceInspector
{
    public SkipSchoolPointInspector():base(){}
}
