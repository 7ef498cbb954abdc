/*
 * Drives the location-selection menu. It fills a snap scroller with one button per location and
 * shows the centred location's name. It also shows exactly one of three status groups: coming
 * soon, needs unlock or press to play. A tap above the scroller becomes a scroll, a crown shake or
 * a scene load, depending on what was tapped and whether the location is unlocked. Start builds
 * the slider before selecting index 0, and the events subscribed in OnEnable are all removed in
 * OnDisable. A daily gift button is shown from save data and shaken in a looping tween while a
 * gift can be activated.
 */
using System;
using DG.Tweening;
using Enums;
using Gamelogic.Extensions;
using I2.Loc;
using Lean.Touch;
using Locations;
using Saves;
using Sound;
using Store;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utils;
using Debug = UnityEngine.Debug;

namespace UI
{
    public class MainMenuSystem : MonoBehaviour
    {
        #region Propertys

        [Header("Settings")]
        public LocationsList LocList;

        [Header("Links")]
        public SnapScroller LocationScroller;

        public Text LocationNameText;
        public Text UnlockCountText;
        public CanvasGroup NeedUnlockGroup;
        public CanvasGroup CoomingSoonGroup;
        public CanvasGroup PressToPlayGroup;
        public Button GiftButton;
        public RectTransform CrownsCount;

        [Header("Prefabs")]
        public GameObject LocationBtn;
        
        #endregion


        #region Private Fields
        
        /// <summary>
        /// Looping shake on the gift button; it is killed before a new shake starts, so two shakes
        /// never stack on the same transform.
        /// </summary>
        private Tween _giftTween;
        private Tween _crownTween;

        /// <summary>
        /// Stays zero until the first OnEnable finishes, because it is assigned after the check
        /// there; this separates the first enable, which Start handles, from later ones, and also
        /// times the tap guard.
        /// </summary>
        private float _enableTime;
        /// <summary>
        /// Set by ChangeLocation and copied to the label in Update every frame, so a text change
        /// made elsewhere is overwritten on the next frame.
        /// </summary>
        private string _currentLocationName = string.Empty;

        private LocationInfo _lastLoadedLocation;
        
        #endregion
        
        
        #region Unity LifeCycle

        /// <summary>
        /// All groups start invisible, so ChangeLocation's alpha checks fade in only the group that
        /// applies.
        /// </summary>
        private void Awake()
        {
            NeedUnlockGroup.alpha = 0;
            PressToPlayGroup.alpha = 0;
            CoomingSoonGroup.alpha = 0;
        }

        private void Start()
        {
            // Elements must exist before selection; UpdateAllSilder in the earlier OnEnable found
            // an empty scroller and did nothing.
            CreateSlider();
            ChangeLocation(0);
            CheckGift();
        }

        private void OnEnable()
        {
            // On re-enable only, re-sync the status groups and gift, because save data or unlock
            // state may have changed while the menu was disabled.
            if (_enableTime > 0)
            {
                ChangeLocation(LocationScroller.CurrentIndex);
                CheckGift();
            }

            _enableTime = Time.time;
            
            LocationScroller.OnScrollChanged += OnSliderChanged;
            LeanTouch.OnFingerTap += OnFingerTap;
            LocalizationManager.OnLocalizeEvent += OnLocalize;
            UpdateAllSilder();
        }

        private void OnLocalize()
        {
            ChangeLocation(LocationScroller.CurrentIndex);
        }

        private void OnDisable()
        {
            // Killing with completion lets the tween's OnKill reset the gift rotation to identity.
            if (_giftTween != null && _giftTween.IsPlaying())
                _giftTween.Kill(true);

            LocationScroller.OnScrollChanged -= OnSliderChanged;
            LeanTouch.OnFingerTap -= OnFingerTap;
            LocalizationManager.OnLocalizeEvent -= OnLocalize;
        }

        private void Update()
        {
            LocationNameText.text = _currentLocationName;
            UpdateAllSilder();
        }
        
        #endregion
        
        
        #region From View To Model
        
        private void OnFingerTap(LeanFinger leanFinger)
        {
            // Taps arriving within LeanTouch's tap threshold of enabling are ignored.
            if(Time.time - _enableTime <= LeanTouch.CurrentTapThreshold)
                return;
            
            // Only react while the Locations screen is current and no popup is open over it.
            if(PersistentSingleton<MainUiSystem>.Instance.CurrentScreen != MenuScreens.Locations 
               || PersistentSingleton<MainUiSystem>.Instance.CurrentPopup != Popups.None)
                return;
            
            Vector3 pos = leanFinger.GetWorldPosition(0);

            Vector3[] corners = new Vector3[4];

            LocationScroller.ScrollArea.GetLocalCorners(corners);

            // corners[0] is the bottom-left corner, so its y is the lower bound; taps at or below
            // it do nothing.
            float minYPosition = corners[0].y;
            
            if (pos.y > minYPosition)
            {
                if (leanFinger.IsOverGui)
                {
                    GameObject currentCenteredElement = LocationScroller.GetElementByIndex(LocationScroller.CurrentIndex);
                    
                    GameObject pressedButton = EventSystem.current.currentSelectedGameObject;        

                    // Tapping a button that is not the centred one only scrolls it to the centre;
                    // a second tap then acts on it.
                    if (pressedButton != null && currentCenteredElement != pressedButton)
                    {
                        LocationScroller.ScrollToElement(pressedButton);
                        return;
                    }
                }
                
                // The action always uses the centred index, so a tap anywhere above the lower
                // bound acts on the centred location.
                LocationInfo info = LocList.Locations[LocationScroller.CurrentIndex];

                if(info.Hidden)
                    return;
                
                if (!info.Unlocked)
                {
                    Debug.Log("Level locked" + info.Name);
                    PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                    
                    // A new punch starts only if none is playing; both completion and kill reset
                    // the crown rotation so it never stays tilted.
                    if(_crownTween == null || !_crownTween.IsPlaying())
                        _crownTween = CrownsCount.DOPunchRotation(new Vector3(0, 0, 15), 1f, 10)
                            .SetEase(Ease.Linear).OnComplete(() =>
                            {
                                CrownsCount.rotation = Quaternion.identity;
                            })
                            .OnKill(() =>
                            {
                                CrownsCount.rotation = Quaternion.identity;
                            });
                    return;
                }
                PersistentSingleton<SoundSystem>.Instance.PlayClickSound();
                PersistentSingleton<SceneSystem>.Instance.LoadLocation(info, MenuTabs.None);
            }
            
        }
       
        #endregion


        #region Slider

        private void OnSliderChanged(int prevIndex, int nextIndex)
        {
            ChangeLocation(nextIndex);
        }

        public void ChangeLocation(int index)
        {
            LocationInfo info = LocList.Locations[index];

            // In edit mode the location is still looked up, so a bad index throws, but no UI is
            // changed.
            if (!Application.isPlaying)
                return;

            string userName = string.Empty;

            // Inside the Location scene for this same location, the live field name is used;
            // otherwise the last online save is read at the same index, which assumes its
            // Locations array follows LocList order.
            if (string.Equals(SceneManager.GetActiveScene().name, "Location")
                && string.Equals(Singleton<Field>.Instance.Location.Name, info.Name))
            {
                userName = Singleton<Field>.Instance.UserDisplayName;
            }
            else
            {
                OnlineSaveData lastSave = PersistentSingleton<SaveSystem>.Instance.GetLastSave();
                
                if(lastSave != null)
                    userName =  lastSave.Locations[index].UserDisplayName;
            }
            
            // A user-chosen name wins; for example, an empty userName falls back to
            // info.DisplayName.
            _currentLocationName = string.IsNullOrEmpty(userName) ? info.DisplayName : userName;

            // Each branch fades in its own group and fades out the other two; the alpha checks
            // avoid restarting a fade on a group already at its target.
            if (info.Hidden)
            {
                // Hidden locations keep the name text but make it fully transparent.
                LocationNameText.color = new Color(1,1,1,0);
                
                if(CoomingSoonGroup.alpha < 1)
                    TweenHelper.FadeIn(CoomingSoonGroup, 0.3f, Ease.InSine);
                
                if(PressToPlayGroup.alpha > 0)
                    TweenHelper.FadeOut(PressToPlayGroup, false, 0.3f, Ease.InSine);
                
                
                if(NeedUnlockGroup.alpha > 0)
                    TweenHelper.FadeOut(NeedUnlockGroup, false, 0.3f, Ease.InSine);

            }
            else if (!info.Unlocked)
            {
                LocationNameText.color = new Color(1,1,1,1);
                
                if(NeedUnlockGroup.alpha < 1)
                    TweenHelper.FadeIn(NeedUnlockGroup, 0.3f, Ease.InSine);

                if(PressToPlayGroup.alpha > 0)
                    TweenHelper.FadeOut(PressToPlayGroup, false, 0.3f, Ease.InSine);
                
                if(CoomingSoonGroup.alpha > 0)
                    TweenHelper.FadeOut(CoomingSoonGroup, false, 0.3f, Ease.InSine);

                // The price text is only refreshed here, so it keeps the last locked location's
                // value while its group is faded out.
                UnlockCountText.text = info.UnlockPrice.ToString();
            }
            else
            {
                LocationNameText.color = new Color(1,1,1,1);
                
                if(PressToPlayGroup.alpha < 1)
                    TweenHelper.FadeIn(PressToPlayGroup, 0.3f, Ease.InSine);
                
                if(NeedUnlockGroup.alpha > 0)
                    TweenHelper.FadeOut(NeedUnlockGroup, false, 0.3f, Ease.InSine);
                
                if(CoomingSoonGroup.alpha > 0)
                    TweenHelper.FadeOut(CoomingSoonGroup, false, 0.3f, Ease.InSine);

            }
        }

        /// <summary>
        /// Adds locations in order up to the first hidden one, then adds that hidden one as a
        /// single "soon" element. With five locations where index 3 is hidden, the scroller gets
        /// four elements and index 4 is never shown. Element i therefore matches LocList index i
        /// for every element.
        /// </summary>
        public void CreateSlider()
        {
            LocationScroller.Clear();

            int hiddenIndex = -1;

            for (int i = 0; i < LocList.Locations.Length; i++)
            {
                LocationInfo location = LocList.Locations[i];

                if (location.Hidden)
                {
                    hiddenIndex = i;
                    break;
                }

                GameObject newBtn = Instantiate(LocationBtn, Vector3.zero, Quaternion.identity);
                newBtn.name = "Location_" + i;

                LocationScroller.AddElement(newBtn);

                UpdateSliderElement(newBtn, location);
            }
            
            if(hiddenIndex != -1)
            {
                GameObject newBtn = Instantiate(LocationBtn, Vector3.zero, Quaternion.identity);
                newBtn.name = "Location_soon";

                LocationScroller.AddElement(newBtn);

                UpdateSliderElement(newBtn, LocList.Locations[hiddenIndex]);
            }
        }


        /// <summary>
        /// Runs from OnEnable and every frame so button states follow unlock changes; it depends on
        /// CreateSlider's index alignment.
        /// </summary>
        private void UpdateAllSilder()
        {
            if(LocationScroller != null && LocationScroller.ElementsCount > 0)
                for (int i = 0; i < LocationScroller.ElementsCount; i++)
                {
                    UpdateSliderElement(LocationScroller.GetElementByIndex(i), LocList.Locations[i]);
                }
        }

        
        /// <summary>
        /// Child 0 is the crown-count marker, shown only for locations that are not hidden and
        /// still locked; the button is interactable only for unlocked, non-hidden ones.
        /// </summary>
        private void UpdateSliderElement(GameObject go, LocationInfo location)
        {
            Image icon = go.GetComponent<Image>();
            Button button = go.GetComponent<Button>();
            Transform crownCount = go.transform.GetChild(0);
            
            icon.sprite = location.Icon;
            
            // Outside play mode every element is shown as a plain interactable icon, because
            // unlock state is not read.
            if (!Application.isPlaying)
            {
                crownCount.gameObject.SetActive(false);
                button.interactable = true;

                return;
            }

            if (location.Hidden)
            {
                crownCount.gameObject.SetActive(false);
                button.interactable = false;
                return;
            }
            
            if (!location.Unlocked)
            {
                crownCount.gameObject.SetActive(true);
                button.interactable = false;
                return;
            }
            crownCount.gameObject.SetActive(false);
            button.interactable = true;
            
        }

        /// <summary>
        /// Matches by Name; when no location matches, index is -1 and nothing scrolls.
        /// </summary>
        public void ScrollToLocation(LocationInfo location)
        {
            int index = Array.FindIndex(LocList.Locations.Array, l => string.Equals(l.Name, location.Name));
            
            if(index >= 0) 
                LocationScroller.ScrollToElement(index);
        }
        
        #endregion


        #region DailyGifts

        private void CheckGift()
        {
            if (_giftTween != null && _giftTween.IsPlaying())
            {
                _giftTween.Kill(true);
            }

            OnlineSaveData onlineSave = PersistentSingleton<SaveSystem>.Instance.GetLastSave();

            // The gift button is visible when there is no save yet or the save's Tutorials flag is
            // false; the shake below is decided separately by the gift service.
            bool canShown = onlineSave == null || !onlineSave.Tutorials;
            
            GiftButton.gameObject.SetActive(canShown);
            
            if(PersistentSingleton<DailyGiftsService>.Instance.CanActivate)
                ShakeGift();
        }

        private void ShakeGift()
        {
            RectTransform giftTransform = GiftButton.GetComponent<RectTransform>();
            
            giftTransform.rotation = Quaternion.identity;

            // Punches 25 degrees on z over 2 seconds after a 0.3-second delay and loops forever;
            // rotation is reset after each loop step and on kill.
            _giftTween = giftTransform.DOPunchRotation(new Vector3(0f, 0f, 25f), 2f, 3)
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Restart)
                .SetDelay(0.3f)
                .OnStepComplete(() => { giftTransform.rotation = Quaternion.identity; })
                .OnComplete(() => { giftTransform.rotation = Quaternion.identity; })
                .OnKill(() => { giftTransform.rotation = Quaternion.identity; });
        }
        #endregion
        
    }
}
