/*
 * Shared organization data types: a template path reference keyed by a long id, a five-part score
 * with value equality, and two marker attributes with no members.
 */
using System;
using FrameworkNs.AssetNs;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using Zennerix.OrganizationSystem;
using Zennerix.School;
using Zennerix.School.Subject;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using ProjectSchoolNs.CharacterNs;
using System.Linq;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.TimeNs;
using ProjectSchoolNs.WorldNs;


namespace ProjectSchoolNs.OrganizationalNs
{
    [Serializable]
    public struct OrganizationConfigPath : IAssetVirtualReference<long>
    {
        public long Id;
        public string Path;
        public bool ModTemplate;

        /// <summary>
        /// Explicit interface members expose Path as the virtual path and Id as the key.
        /// </summary>
        string IAssetVirtualReference.VirtualPath => Path;
        long IAssetVirtualReference<long>.Key => Id;
    }

    [Serializable]
    public struct OrganizationScore : IEquatable<OrganizationScore>
    {
        public int SizeScore;
        public int BeautifulScore;
        public int BrightnessScore;
        public int FunctionScore;
        public int ManageScore;

        /// <summary>
        /// Plain sum of the five parts, for example 1+2+3+4+5 gives 15.
        /// </summary>
        public int Total => SizeScore + BeautifulScore + BrightnessScore + FunctionScore + ManageScore;


        public bool Equals(OrganizationScore other)
        {
            return SizeScore == other.SizeScore && BeautifulScore == other.BeautifulScore && BrightnessScore == other.BrightnessScore && FunctionScore == other.FunctionScore && ManageScore == other.ManageScore;
        }

        public override bool Equals(object obj)
        {
            return obj is OrganizationScore other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields that Equals compares, so equal scores hash equally.
            return HashCode.Combine(SizeScore, BeautifulScore, BrightnessScore, FunctionScore, ManageScore);
        }
    }

    /// <summary>
    /// Marker attribute with no data; it may be placed once on any kind of target.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class OrganizationSelectorAttribute : Attribute
    {
    }

    /// <summary>
    /// Marker attribute with no data; it may be placed once on any kind of target.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class RuntimeOrganizationSelecterAttribute : Attribute
    {
    }
}
