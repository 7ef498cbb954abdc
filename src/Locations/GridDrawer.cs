/*
 * Draws an isometric grid outline with one LineRenderer, from tile Pos across Size tiles,
 * converting tile corners to screen positions through the given IsoWorld. It also runs in edit
 * mode and is redrawn every frame in the editor, so inspector changes show immediately.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Locations {
    [ExecuteInEditMode]
    public class GridDrawer : MonoBehaviour {
        public IsoTools.IsoWorld World;
        public Color GridColor = Color.white;
        [Tooltip("С какого тайла начать рисовать сетку")]public Vector3 Pos = Vector3.zero;
        [Tooltip("Размер сетки в тайлах")]public Vector3 Size = new Vector3(10, 10, 0);

        private LineRenderer _lr;

        const string GridLayer = "Background";

        private void Awake() {
            _lr = GetComponent<LineRenderer>();
            // Drawn on the background layer at sorting order 100.
            _lr.sortingLayerName = GridLayer;
            _lr.sortingOrder = 100;
        }

        private void Start() {
            UpdateGrid();
        }

        private void Update() {
            if (Application.isEditor) {
                UpdateGrid();
            }
        }

        /// <summary>
        /// A LineRenderer draws one continuous polyline, so the back flag reverses every other line
        /// to make consecutive lines join end to end in a zigzag. The flag keeps alternating from
        /// the x pass into the y pass. Size is rounded to whole tiles. Example: Size (2,3) gives 3
        /// lines along x and 4 along y, which is 14 points.
        /// </summary>
        public void UpdateGrid() {
            List<Vector3> points = new List<Vector3>();
            var w = Mathf.RoundToInt(Size.x);
            var h = Mathf.RoundToInt(Size.y);
            var back = false;
            for (var x = 0; x <= w; x++) {
                var p1 = World.IsoToScreen(new Vector3(Pos.x + x, Pos.y, Pos.z));
                var p2 = World.IsoToScreen(new Vector3(Pos.x + x, Pos.y + h, Pos.z));
                if (back) {
                    points.Add(p2);
                    points.Add(p1);   
                }
                else {
                    points.Add(p1);
                    points.Add(p2);   
                }
                back = !back;
            }
                
            for (var y = 0; y <= h; y++) {
                var p1 = World.IsoToScreen(new Vector3(Pos.x, Pos.y + y, Pos.z));
                var p2 = World.IsoToScreen(new Vector3(Pos.x + w, Pos.y + y, Pos.z));
                if (back) {
                    points.Add(p2);
                    points.Add(p1);   
                }
                else {
                    points.Add(p1);
                    points.Add(p2);   
                }
                back = !back;
            }

            _lr.endColor = _lr.startColor = GridColor;
            _lr.positionCount = points.Count;
            _lr.SetPositions(points.ToArray());
        }
    }
}
