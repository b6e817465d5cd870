// Stand-in for the Polydraw asset's Draw: collects the points of a polygon being drawn; building its mesh is left out.
using System.Collections.Generic;
using UnityEngine;

namespace Polydraw
{
    /// <summary>
    /// The shared drawer, created on first use. NewShape starts a point list and a preview object (a mesh renderer with a material the caller sets up);
    /// FinishDrawing ends the shape (no mesh is built on the target); CleanUp drops both.
    /// </summary>
    public class Draw : MonoBehaviour
    {
        static Draw shared;

        List<Vector2> points = new List<Vector2>();
        GameObject preview;

        public static Draw instance
        {
            get
            {
                if (shared == null)
                {
                    shared = new GameObject("Polydraw").AddComponent<Draw>();
                }
                return shared;
            }
        }

        void Awake()
        {
            if (shared == null)
            {
                shared = this;
            }
        }

        /// <summary>The points of the current shape, in the order added.</summary>
        public List<Vector2> Points { get { return points; } }

        public void NewShape()
        {
            points = new List<Vector2>();
            if (preview == null)
            {
                preview = new GameObject("Polydraw Preview", typeof(MeshFilter), typeof(MeshRenderer));
                preview.GetComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "Polydraw Preview" };
            }
            preview.SetActive(true);
        }

        public void AddNewPoint(Vector2 point)
        {
            points.Add(point);
        }

        public GameObject GetPreviewShape()
        {
            return preview;
        }

        public void FinishDrawing(GameObject target)
        {
            if (preview != null)
            {
                preview.SetActive(false);
            }
        }

        public void CleanUp()
        {
            points = new List<Vector2>();
            if (preview != null)
            {
                preview.SetActive(false);
            }
        }
    }
}
