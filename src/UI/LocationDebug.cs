/*
 * Debug controls for a location view. A number typed into the input sets the iso world's tile
 * size, redraws the grid and refits every SimpleBuilding sprite. It then scales the background by
 * the ratio to the tile size read at Start. Separate handlers show or hide the background and the
 * grid.
 */
using IsoTools;
using Locations;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    public class LocationDebug : Gamelogic.Extensions.Singleton<LocationDebug>
    {
        public IsoWorld World;
        public GridDrawer GridDrawer;
        public InputField SizeInput;
        public GameObject Background;
        
        public Field Field;

        private float _baseSize;

        private void Start() {
            SizeInput.text = World.tileSize.ToString();
            Field = Field.Instance;
            _baseSize = World.tileSize;
        }

        public void ChangeGridSize(string sizeString) {
            // int.Parse throws if the text is not a whole number.
            var gridSize = int.Parse(sizeString);

            World.tileSize = gridSize;
            GridDrawer.UpdateGrid();

            var buildings = World.gameObject.GetComponentsInChildren<SimpleBuilding>();
            foreach (var t in buildings)
            {
                t.FitSpriteToGrid();
            }

            // _baseSize is captured in Start, so the scale is relative to that tile size; for
            // example, a base of 32 and a new size of 64 gives a scale of 2.
            var scale = gridSize / _baseSize;
            Background.transform.localScale = new Vector3(scale, scale, 1);
        }

        public void ToggleBackground(bool value) {
            Background.SetActive(value);
        }

        public void ToggleGrid(bool value) {
            GridDrawer.gameObject.SetActive(value);
        }

        #region Save/Load

        public void Save() {
        }

        public void Load() {
        }

        #endregion
    }
}
