/*
 * Holds scene references for a character preview: a camera and separate male and female preview
 * points.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Zennerix.OrganizationSystem;

public class ChrarcterPreviewApartment : MonoBehaviour
{
    public Camera PreviewCamera;

    public Transform PreviewPoint_male;

    public Transform PreviewPoint_female;
}
