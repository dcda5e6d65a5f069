/*
 * Labels a rectangle's four edges with its width and height, runs in the editor as well, and each
 * frame shows only the edge markers whose map-space direction points along the camera's horizontal
 * forward. Labels are turned to the camera and scaled by its zoom level.
 */
using FrameworkNs;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.WorldNs;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace ProjectSchoolNs
{
    [ExecuteInEditMode]
    public class UIRangeBound : MonoBehaviour
    {
        public RectTransform rectTransform;
        public TextMeshProUGUI Nt, Et, St, Wt;
        public GameObject Ngo, Ego, Sgo, Wgo;
        public Vector3 Ndir, Edir, Sdir, Wdir;
        public List<float> scaleByCameraZoom;
        /// <summary>
        /// Starts hidden, so a caller must activate the object before Update runs.
        /// </summary>
        void Awake()
        {
            gameObject.SetActive(false);
        }
        void Update()
        {
            if (rectTransform == null)
                rectTransform = transform.GetComponent<RectTransform>();
            // North and south labels use the rect's width, and east and west use its height.
            // Each opposite pair of edges shows one dimension.
            Nt.text = rectTransform.sizeDelta.x.ToString("0");
            St.text = rectTransform.sizeDelta.x.ToString("0");
            Et.text = rectTransform.sizeDelta.y.ToString("0");
            Wt.text = rectTransform.sizeDelta.y.ToString("0");
            Vector3 facedir = Vector3.zero;
            if (Module<CameraModule>.Instance != null)
            {
                facedir = Module<CameraModule>.Instance.MainControl.Camera.transform.forward;
                // Zoom is used as an index into scaleByCameraZoom, so the list needs an entry for
                // every zoom level.
                Nt.transform.localScale = Vector3.one * scaleByCameraZoom[Module<CameraModule>.Instance.MainControl.Zoom];
                St.transform.localScale = Vector3.one * scaleByCameraZoom[Module<CameraModule>.Instance.MainControl.Zoom];
                Et.transform.localScale = Vector3.one * scaleByCameraZoom[Module<CameraModule>.Instance.MainControl.Zoom];
                Wt.transform.localScale = Vector3.one * scaleByCameraZoom[Module<CameraModule>.Instance.MainControl.Zoom];
            }
            // Labels face along the camera forward. Without a camera module, facedir stays zero.
            Nt.rectTransform.forward = facedir;
            St.rectTransform.forward = facedir;
            Et.rectTransform.forward = facedir;
            Wt.rectTransform.forward = facedir;
            // Flattening to the horizontal plane makes the edge test ignore camera pitch.
            facedir.y = 0;
            // Each direction is mapped through the tiled map's local-to-world matrix. A marker
            // shows when its direction is not opposite the camera. With a zero facedir every dot
            // product is 0, so all four markers show.
            Ngo.SetActive(Vector3.Dot(facedir, TiledMapTransfrom.localToWorld.MultiplyVector(Ndir)) >= 0);
            Ego.SetActive(Vector3.Dot(facedir, TiledMapTransfrom.localToWorld.MultiplyVector(Edir)) >= 0);
            Sgo.SetActive(Vector3.Dot(facedir, TiledMapTransfrom.localToWorld.MultiplyVector(Sdir)) >= 0);
            Wgo.SetActive(Vector3.Dot(facedir, TiledMapTransfrom.localToWorld.MultiplyVector(Wdir)) >= 0);
        }
    }
}
