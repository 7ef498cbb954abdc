/*
 * Lets the player move one building at a time across the isometric field and drop it on free
 * tiles. StartMove takes the building off the field's tile map, shows a helper grid that hides
 * occupied tiles, and fades out the location's other buildings. LeanTouch finger events then pick
 * the building up, move it tile by tile and drop it; the tint turns red while the spot is
 * off-screen or overlaps another object. CompleteMove either snaps the building back and keeps the
 * move open, or puts it back on the field, starts construction for level-0 buildings, restores the
 * fade and raises the move-end event. _selectedBuilding is the shared state that gates every
 * handler, so a second StartMove is ignored while a move is open.
 */
using System;
using System.Collections.Generic;
using Events;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using Gamelogic.Extensions;
using Lean.Touch;
using Saves;
using UnityEngine;
using Utils;
using Debug = UnityEngine.Debug;

namespace Locations {
    public class FieldEditor : Singleton<FieldEditor> {
        public Field Field;
        
        [Tooltip("Каким цветом подсвечивать занятые клетки")] public Color RedColor = Color.red;
        [Tooltip("Каким цветом подсвечивать незанятые клетки")] public Color GreenColor = Color.green;
        [Tooltip("Цвет, которым выделяется строение, если его нельзя разместить")] public Color BadPositionColor = new Color(1, 0, 0, 1);
        public GameObject GridSprite;
        public GameObject EmptySprite;
        
        /// <summary>
        /// The building being moved. It is non-null from StartMove until CompleteMove finishes, and
        /// every input handler returns early while it is null.
        /// </summary>
        private IBuilding _selectedBuilding;
        /// <summary>
        /// The tile the building stood on when the move began. An invalid drop snaps back here, and
        /// so does a cancel of an already built building.
        /// </summary>
        private Vector3 _pickPosition;
        /// <summary>
        /// Set when a finger went down on the building itself and cleared on finger up or loss of
        /// focus. Dragging only moves the building while it is set.
        /// </summary>
        private bool _picked;
        /// <summary>
        /// Offset from the touched tile to the building's tile. It keeps the building at the same
        /// relative spot under the finger instead of jumping its origin to the finger.
        /// </summary>
        private Vector3 _pickDelta;
        /// <summary>
        /// Where a cancelled level-0 building is parked, away from the visible field.
        /// </summary>
        private readonly Vector3 _outOfField = new Vector3(-100, -100, 0);
        private readonly Vector3 _buildingStartPos = new Vector3(-7, -11, 0);
        /// <summary>
        /// Stored by StartMove and read by CompleteMove. It decides whether a freshly placed
        /// building's first upgrade is completed at once.
        /// </summary>
        private bool _instantBuild;

        private const string BuildingsLayer = "Buildings";
        private const string EditLayer = "Editing";

        private IsoTools.IsoWorld _gridWorld;
        private Dictionary<IsoTools.IsoObject, SpriteRenderer> _gridTiles;

        private const float FadeTime = 0.3f;
        private readonly List<Tween> _fadeTweens = new List<Tween>();

        /// <summary>
        /// Falls back to a Field on the same GameObject. The grid is built once here and stays
        /// hidden until a move starts.
        /// </summary>
        private void Awake() {
            if (Field == null) {
                Field = GetComponent<Field>();
            }
            
            _selectedBuilding = null;
            CreateGridWorld();
            _gridWorld.gameObject.SetActive(false);
            GridSprite.gameObject.SetActive(false);
        }

        /// <summary>
        /// Handlers are added on enable and removed on disable in matching pairs, so a disabled
        /// editor receives no touches.
        /// </summary>
        private void OnEnable() {
            LeanTouch.OnFingerDown += OnFingerDown;
            LeanTouch.OnFingerUp += OnFingerUp;
            LeanTouch.OnFingerSet += OnFingerSet;
            LeanTouch.OnFingerTap += OnFingerTap;
        }

        private void OnDisable() {
            LeanTouch.OnFingerDown -= OnFingerDown;
            LeanTouch.OnFingerUp -= OnFingerUp;
            LeanTouch.OnFingerSet -= OnFingerSet;
            LeanTouch.OnFingerTap -= OnFingerTap;
        }

        /// <summary>
        /// The grid is repainted every frame only while it is visible, that is, during a move.
        /// </summary>
        private void Update() {
            if (_gridWorld.gameObject.activeSelf) {
                RepaintGrid();
            }
        }
        
        /// <summary>
        /// When the app loses focus the move is cancelled, so a half-dragged building is never left
        /// off the field. The finger's pick ends with it.
        /// </summary>
        private void OnApplicationFocus(bool hasFocus) {
            if (!hasFocus) {
                if (_selectedBuilding != null) {
                    _picked = false;
                    CompleteMove(true);
                }
            }
        }

        /// <summary>
        /// The grid lives in its own IsoWorld with the field world's tile parameters copied over,
        /// so its tiles line up with the field's tiles. Candidates run from -13 to 13 on both axes,
        /// which is 27 × 27 = 729 positions. Only those that IsoOnScreen accepts get a sprite, and
        /// each sprite's IsoObject is mapped to its renderer for repainting.
        /// </summary>
        private void CreateGridWorld() {
            GameObject worldGo = new GameObject("Grid_World");
            worldGo.transform.position = Field.transform.position;
            _gridWorld = worldGo.AddComponent<IsoTools.IsoWorld>();
            _gridWorld.tileSize = Field.World.tileSize;
            _gridWorld.tileRatio = Field.World.tileRatio;
            _gridWorld.tileAngle = Field.World.tileAngle;
            _gridWorld.tileHeight = Field.World.tileHeight;
            _gridWorld.stepDepth = Field.World.stepDepth;
            _gridWorld.startDepth = Field.World.startDepth;
            
            var offset = new Vector2(-13, -13);
            var end = new Vector2(13, 13);

            _gridTiles = new Dictionary<IsoTools.IsoObject, SpriteRenderer>();
            
            for (float i = offset.x; i <= end.x; i++) {
                for (float j = offset.y; j <= end.y; j++) {
                    if (!Utils.IsoHelper.IsoOnScreen(_gridWorld, new Vector2(i, j))) {
                        continue;
                    }
                    var obj = Instantiate(EmptySprite, Vector3.zero, Quaternion.identity);
                    var sr = obj.GetComponent<SpriteRenderer>();
                    var isoObj = obj.GetComponent<IsoTools.IsoObject>();
                    isoObj.position = new Vector3(i, j, 0);
                    sr.color = GreenColor;
                    isoObj.transform.SetParent(_gridWorld.transform);
                    _gridTiles.Add(isoObj, sr);
                }
            }
        }

        /// <summary>
        /// A tile is shown only when the field has no object at its position. StartMove removed the
        /// moved building from the field first, so the tiles under it show as free.
        /// </summary>
        private void RepaintGrid() {
            foreach (var pair in _gridTiles) {
                var obj = pair.Key;
                var sr = pair.Value;
                sr.gameObject.SetActive(this.Field.GetTileObject(obj.position) == null);
            }
        }

        /// <summary>
        /// Fades that are still playing are killed with complete=true, so they jump to their end
        /// alpha before the new fade starts. Each building of the current location is faded except
        /// those whose Name equals the excluded building's Name.
        /// </summary>
        private void FadeBuildings(float targetAlpha, IBuilding excludeBuilding) {
            foreach (var fadeTween in _fadeTweens) {
                if (fadeTween != null && fadeTween.IsPlaying()) {
                    fadeTween.Kill(true);
                }
            }
            _fadeTweens.Clear();
            var currentLoc = PersistentSingleton<DataShareSystem>.Instance.CurrentLocation.Name;
            var buildings = PersistentSingleton<BuildingsPool>.Instance.GetUserBuildingsByLocation(currentLoc);
            foreach (var building in buildings) {
                if (excludeBuilding.Name.Equals(building.Name)) {
                    continue;
                }
                var tween = building.Renderer.DOFade(targetAlpha, FadeTime).SetEase(Ease.OutSine);
                _fadeTweens.Add(tween);
            }
        }
        
        /// <summary>
        /// Ignored while another move is open.
        /// </summary>
        public void StartMove(IBuilding building, bool instantBuild = false) {
            if (_selectedBuilding != null) {
                return;
            }

            _instantBuild = instantBuild;

            // The building is taken out of the field's tile map first. Otherwise its own footprint
            // would count as an overlap in the intersect checks, and its tiles would stay hidden
            // in the grid.
            this.Field.RemoveTileObject(building);

            var onScreen = IsoHelper.IsoOnScreen(this.Field.World, (Vector2)building.IsoObject.position);
            // A building whose position is off-screen, for example one not yet placed, is moved to
            // the fixed start position. That position then becomes the snap-back point.
            if (!onScreen) {
                building.IsoObject.position = _buildingStartPos;
            }
            _pickPosition = building.IsoObject.position;
            
            _selectedBuilding = building;
            _selectedBuilding.gameObject.SetActive(true);
            _selectedBuilding.gameObject.transform.SetParent(this.Field.transform);
            // The edit sorting layer keeps the moved building drawn apart from the ordinary
            // buildings layer.
            building.Renderer.sortingLayerName = EditLayer;
            
            _gridWorld.gameObject.SetActive(true);
            GridSprite.gameObject.SetActive(true);
            
            var intersect = IsoHelper.ObjectsIsIntersect(this.Field, _selectedBuilding.IsoObject.position, _selectedBuilding.IsoObject.size);
            _selectedBuilding.Renderer.color = intersect ? BadPositionColor : Color.white;

            FadeBuildings(0f, _selectedBuilding);
            
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingMoveStartEvent(building));
        }

        /// <summary>
        /// With forceCancel false and an invalid spot, the building snaps back to _pickPosition,
        /// stays red and remains selected, so the player can drag again. With forceCancel, a
        /// level-0 building is parked at _outOfField and any other building returns to
        /// _pickPosition. In every case that gets past the early returns, the building is put back
        /// into the field's tile map and the editing visuals are undone.
        /// </summary>
        public void CompleteMove(bool forceCancel = false) {
            if (_selectedBuilding == null) {
                return;
            }
            var userBuilding = (UserBuilding)_selectedBuilding;
            var isoTilePos = _selectedBuilding.IsoObject.position;
            var onScreen = IsoHelper.IsoOnScreen(this.Field.World, (Vector2)_selectedBuilding.IsoObject.position);
            // A spot counts as invalid when it is off-screen or overlaps an object on the field.
            var intersect = !onScreen || IsoHelper.ObjectsIsIntersect(this.Field, isoTilePos, _selectedBuilding.IsoObject.size);

            if (intersect || forceCancel) {
                if (intersect && !forceCancel) {
                    _selectedBuilding.IsoObject.position = _pickPosition;
                    _selectedBuilding.Renderer.color = BadPositionColor;
                    return;
                }

                if ((int) userBuilding.UpgradeComponent.Level == 0) {
                    _selectedBuilding.IsoObject.position = _outOfField;
                }
                else {
                    _selectedBuilding.IsoObject.position = _pickPosition;
                }
            }
            _selectedBuilding.Renderer.color = Color.white;
            _selectedBuilding.Renderer.sortingLayerName = BuildingsLayer;    
            Field.SetTileObject(_selectedBuilding);
            
            _gridWorld.gameObject.SetActive(false);
            GridSprite.gameObject.SetActive(false);

            // Only a level-0 building dropped on a valid spot without cancel starts its upgrade to
            // level 1. With _instantBuild set, that upgrade is also completed immediately.
            if (userBuilding != null && !intersect && !forceCancel && (int) userBuilding.UpgradeComponent.Level == 0) {
                userBuilding.UpgradeComponent.StartUpgrade(1, _instantBuild);
                if (_instantBuild) {
                    userBuilding.UpgradeComponent.CompleteUpgrade(true, true);
                }
            }

            FadeBuildings(1f, _selectedBuilding);
            
            // The selection is cleared before the event is raised, so listeners already see no
            // move in progress.
            var movedBuilding = _selectedBuilding;
            _selectedBuilding = null;
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingMoveEndEvent(movedBuilding));
        }
        
        private void OnFingerTap(LeanFinger leanFinger) {
        }

        /// <summary>
        /// Only the first finger, and only away from GUI, can pick the building. The touch's world
        /// point is tested against the renderer bounds with their centre flattened to z = 0.
        /// Example: building at tile (3,4,0) and finger on tile (2,4,0) gives _pickDelta (1,0,0).
        /// </summary>
        private void OnFingerDown(LeanFinger leanFinger) {
            if (_selectedBuilding == null || leanFinger.IsOverGui || leanFinger.Index != 0) {
                return;
            }

            var isoTilePos = IsoHelper.GetIsoTilePosition(this.Field.World, leanFinger);
            Vector3 tfPos = leanFinger.GetWorldPosition(-Camera.main.transform.position.z);
            var buildBounds = _selectedBuilding.Renderer.bounds;
            buildBounds.center = new Vector3(buildBounds.center.x, buildBounds.center.y, 0);
            var isOnBuilding = buildBounds.Contains(tfPos);
            
            if (isOnBuilding) {
                _picked = true;
                _pickDelta = _selectedBuilding.IsoObject.position - isoTilePos;
                PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingPickStartEvent());
            }
        }

        /// <summary>
        /// Called while the finger is held. With _pickDelta (1,0,0), a finger on tile (5,6) places
        /// the building at (6,6). The position is applied even on an invalid spot, and only the
        /// tint shows that the spot is invalid.
        /// </summary>
        private void OnFingerSet(LeanFinger leanFinger) {
            if (_selectedBuilding == null || !_picked || leanFinger.IsOverGui || leanFinger.Index != 0) {
                return;
            }

            var isoTilePos = IsoHelper.GetIsoTilePosition(this.Field.World, leanFinger);
            isoTilePos += _pickDelta;

            var onScreen = IsoHelper.IsoOnScreen(this.Field.World, (Vector2)isoTilePos);
            var intersect = !onScreen || IsoHelper.ObjectsIsIntersect(this.Field, isoTilePos, _selectedBuilding.IsoObject.size);

            _selectedBuilding.IsoObject.position = isoTilePos;

            _selectedBuilding.Renderer.color = intersect ? BadPositionColor : Color.white;
        }

        /// <summary>
        /// Releasing the first finger after a pick tries to finish the move. On an invalid spot,
        /// CompleteMove snaps the building back and the move stays open.
        /// </summary>
        private void OnFingerUp(LeanFinger leanFinger) {
            if (_selectedBuilding == null || leanFinger.Index != 0 || !_picked) {
                return;
            }
            
            _picked = false;
            PersistentSingleton<EventManager>.Instance.TriggerEvent(new BuildingPickEndEvent());
            CompleteMove();
        }
    }
}
