// Stand-in for Unity's UGUI (UnityEngine.UI): graphics build their mesh into a VertexHelper, which
// the host's side can read; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public sealed class VertexHelper
    {
        private readonly List<Vector3> positions = new List<Vector3>();
        private readonly List<Color32> colors = new List<Color32>();
        private readonly List<int> indices = new List<int>();

        public int currentVertCount => positions.Count;
        public int currentIndexCount => indices.Count;

        public void Clear()
        {
            positions.Clear();
            colors.Clear();
            indices.Clear();
        }

        public void AddVert(Vector3 position, Color32 color, Vector4 uv0)
        {
            positions.Add(position);
            colors.Add(color);
        }

        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            indices.Add(idx0);
            indices.Add(idx1);
            indices.Add(idx2);
        }
    }

    public class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => (RectTransform)transform;

        internal override bool NeedsRectTransform => true;

        /// <summary>
        /// This marks nothing, while Unity queues the graphic for a mesh rebuild.
        /// </summary>
        public virtual void SetVerticesDirty()
        {
        }

        /// <summary>
        /// This only clears, so Image and RawImage, which do not override it, build no vertices.
        /// Unity's Graphic fills one quad over its rect in its color.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        // The host's side: the mesh this graphic builds now.
        public VertexHelper HostMesh()
        {
            var vh = new VertexHelper();
            OnPopulateMesh(vh);
            return vh;
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public sealed class CanvasScaler : Behaviour
    {
        public enum ScaleMode
        {
            ConstantPixelSize = 0,
            ScaleWithScreenSize = 1,
        }

        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }
}
