/*
 * Defines the game's event payloads: classes implementing IGameEvent that carry data about
 * gameplay, currencies, buildings, saves, purchases, UI, ads and server notifications. Every class
 * except NakamaNotificationEvent only stores its constructor arguments in public fields and has no
 * other logic. Several carry no data and signal only that something happened.
 * NakamaNotificationEvent wraps a Nakama notification and exposes it through properties,
 * converting its millisecond timestamps to DateTime values and parsing its JSON content on
 * request. Apart from PopupShowEvent.Screen, the public fields are writable, so a change made
 * through one reference shows for every holder of the same instance.
 */
using System;
using System.Collections.Generic;
using Achievements;
using Avatars;
using Cloud;
using ClickBonuses;
using Enums;
using Locations;
using Quests;
using Saves;
using Store;
using Tower;
using Nakama;
using UnityEngine;
using UnityEngine.Purchasing;
using Utils;

namespace Events
{
    /// <summary>
    /// Position and size are Vector3 structs copied at construction, so later moves of the block do
    /// not change them; Settings is a shared reference.
    /// </summary>
    public class BlockHitEvent : IGameEvent
    {
        public BuildingSettings Settings;
        public HitTypes HitType;
        public Vector3 BlockPosition;
        public Vector3 BlockSize;
        public int TowerHeight;
        public int StreakCount;

        public BlockHitEvent(BuildingSettings settings, HitTypes hitType, Vector3 blockPosition, Vector3 blockSize, int towerHeight, int streakCount)
        {
            Settings = settings;
            HitType = hitType;
            BlockPosition = blockPosition;
            BlockSize = blockSize;
            TowerHeight = towerHeight;
            StreakCount = streakCount;
        }
    }
    
    /// <summary>
    /// LastBlock is a reference to the GameObject passed in, so if something destroys that object,
    /// the field points at a destroyed Unity object.
    /// </summary>
    public class BlockCancelEvent : IGameEvent
    {
        public int TowerHeight;
        public GameObject LastBlock;
        
        public BlockCancelEvent(GameObject lastBlock, int towerHeight)
        {
            TowerHeight = towerHeight;
            LastBlock = lastBlock;
        }
    }

    /// <summary>
    /// The LocationInfo is shared by reference with the caller, not copied.
    /// </summary>
    public class GameStartEvent: IGameEvent
    {
        public LocationInfo Location;

        public GameStartEvent(LocationInfo location)
        {
            Location = location;
        }
    }
    
    /// <summary>
    /// Tower is the caller's own list, not a copy, so later changes to that list show through this
    /// event; the two flags are plain copies.
    /// </summary>
    public class GameOverEvent : IGameEvent
    {
        public List<GameObject> Tower;
        public GameObject TowerGameObject;
        public bool ContinueUsed;
        public bool IsBestResult;

        public GameOverEvent(List<GameObject> tower, GameObject towerGameObject, bool continueUsed, bool isBestResult)
        {
            Tower = tower;
            TowerGameObject = towerGameObject;
            ContinueUsed = continueUsed;
            IsBestResult = isBestResult;
        }
    }
    
    /// <summary>
    /// TowerHeight is passed separately and is not computed from Tower, so nothing here keeps the
    /// two consistent.
    /// </summary>
    public class ContinueUsedEvent : IGameEvent
    {
        public List<GameObject> Tower;
        public int TowerHeight;

        public ContinueUsedEvent(List<GameObject> tower, int towerHeight)
        {
            Tower = tower;
            TowerHeight = towerHeight;
        }
    }

    /// <summary>
    /// Coins come as the new value and the delta, while crowns come as previous and new values; the
    /// city is identified only by a string.
    /// </summary>
    public class CoinsChanged : IGameEvent
    {
        public string City;
        public double NewCoins;
        public double CoinsDelta;
        public float PrevCrowns;
        public float NewCrowns;
        
        public CoinsChanged(string city, double newCoins, double coinsDelta, float prevCrowns, float newCrowns)
        {
            City = city;
            NewCoins = newCoins;
            CoinsDelta = coinsDelta;
            PrevCrowns = prevCrowns;
            NewCrowns = newCrowns;
        }
    }

    /// <summary>
    /// No delta is stored; the change is NextPrestige - PrevPrestige, so going from 3 to 5 gives 2.
    /// </summary>
    public class AllPrestigeChanged : IGameEvent
    {
        public int PrevPrestige;
        public int NextPrestige;

        public AllPrestigeChanged(int prevPrestige, int nextPrestige)
        {
            PrevPrestige = prevPrestige;
            NextPrestige = nextPrestige;
        }
    }

    /// <summary>
    /// Stores the change and the resulting count as given; the previous count is not stored.
    /// </summary>
    public class GemsChanged : IGameEvent
    {
        public int Delta;
        public int NewCount;
        
        public GemsChanged(int delta, int newCount)
        {
            Delta = delta;
            NewCount = newCount;
        }
    }
    
    /// <summary>
    /// Same shape as GemsChanged, for stars.
    /// </summary>
    public class StarsChanged : IGameEvent
    {
        public int Delta;
        public int NewCount;

        public StarsChanged(int delta, int newCount)
        {
            Delta = delta;
            NewCount = newCount;
        }
    }

    /// <summary>
    /// GemsCount is supplied by the caller and is not read from the achievement object.
    /// </summary>
    public class AchievementCompleteEvent : IGameEvent
    {
        public AbstractAchievement Achievement;
        public int GemsCount;

        public AchievementCompleteEvent(AbstractAchievement achievement, int gemsCount)
        {
            Achievement = achievement;
            GemsCount = gemsCount;
        }
    }

    public class QuestCompleteEvent : IGameEvent
    {
        public AbstractQuest Quest;

        public QuestCompleteEvent(AbstractQuest quest)
        {
            Quest = quest;
        }
    }
    
    /// <summary>
    /// LevelDelta and EndLevel are both passed in, and the constructor does not check that they
    /// agree; the cost is a double.
    /// </summary>
    public class BuildingUpgradeStartEvent : IGameEvent
    {
        public UserBuilding Building;
        public double UpgradeCost;
        public int LevelDelta;
        public int EndLevel;

        public BuildingUpgradeStartEvent(UserBuilding building, double upgradeCost, int levelDelta, int endLevel)
        {
            Building = building;
            UpgradeCost = upgradeCost;
            LevelDelta = levelDelta;
            EndLevel = endLevel;
        }
    }
    
    /// <summary>
    /// Carries the gems count and whether workers were used, both as given by the caller.
    /// </summary>
    public class BuildingForceUpgradeEvent : IGameEvent
    {
        public UserBuilding Building;
        public int GemsCount;
        public bool WithWorkers;

        public BuildingForceUpgradeEvent(UserBuilding building, int gemsCount, bool withWorkers)
        {
            Building = building;
            GemsCount = gemsCount;
            WithWorkers = withWorkers;
        }
    }

    /// <summary>
    /// Old and new levels are passed separately and are not checked against each other.
    /// </summary>
    public class BuildingUpgradeCompleteEvent : IGameEvent
    {
        public UserBuilding Building;
        public int LevelOld;
        public int LevelNew;

        public BuildingUpgradeCompleteEvent(UserBuilding building, int levelOld, int levelNew)
        {
            Building = building;
            LevelOld = levelOld;
            LevelNew = levelNew;
        }
    }

    /// <summary>
    /// The constructor's fromAutoCollect argument is stored in AutoCollect, and fromPast in
    /// FromPast.
    /// </summary>
    public class PassiveIncomeEvent : IGameEvent
    {
        public UserBuilding Building;
        public double Count;
        public bool AutoCollect;
        public bool FromPast;

        public PassiveIncomeEvent(UserBuilding building, double count, bool fromAutoCollect, bool fromPast)
        {
            Building = building;
            Count = count;
            AutoCollect = fromAutoCollect;
            FromPast = fromPast;
        }
    }
    
    /// <summary>
    /// Carries only the building and amount, without the collection flags of PassiveIncomeEvent.
    /// </summary>
    public class PassiveIncomePreparedEvent : IGameEvent
    {
        public UserBuilding Building;
        public double Count;

        public PassiveIncomePreparedEvent(UserBuilding building, double count)
        {
            Building = building;
            Count = count;
        }
    }

    /// <summary>
    /// The move events take the IBuilding interface rather than UserBuilding, so any IBuilding
    /// implementation can be carried.
    /// </summary>
    public class BuildingMoveStartEvent : IGameEvent
    {
        public IBuilding Building;

        public BuildingMoveStartEvent(IBuilding building)
        {
            Building = building;
        }
    }
    
    /// <summary>
    /// Same payload as BuildingMoveStartEvent.
    /// </summary>
    public class BuildingMoveCancelEvent : IGameEvent
    {
        public IBuilding Building;

        public BuildingMoveCancelEvent(IBuilding building)
        {
            Building = building;
        }
    }
    
    /// <summary>
    /// Same payload as BuildingMoveStartEvent.
    /// </summary>
    public class BuildingMoveEndEvent : IGameEvent
    {
        public IBuilding Building;

        public BuildingMoveEndEvent(IBuilding building)
        {
            Building = building;
        }
    }

    /// <summary>
    /// No data; its type alone is the signal.
    /// </summary>
    public class BuildingPickStartEvent : IGameEvent
    {
        
    }
    
    /// <summary>
    /// No data; its type alone is the signal.
    /// </summary>
    public class BuildingPickEndEvent : IGameEvent
    {
        
    }
    
    /// <summary>
    /// Pairs the improvement with the location it belongs to, both by reference.
    /// </summary>
    public class ImprovementActivateEvent : IGameEvent
    {
        public ImprovementData Improvement;
        public LocationInfo Location;

        public ImprovementActivateEvent(ImprovementData improvement, LocationInfo location)
        {
            Improvement = improvement;
            Location = location;
        }
    }
    
    /// <summary>
    /// CountToday is whatever count the caller passes.
    /// </summary>
    public class WonderWorkersUsedEvent : IGameEvent
    {
        public UserBuilding UserBuilding;
        public int CountToday;

        public WonderWorkersUsedEvent(UserBuilding userBuilding, int countToday)
        {
            UserBuilding = userBuilding;
            CountToday = countToday;
        }
    }

    /// <summary>
    /// Carries the bonus and its Transform, both as references.
    /// </summary>
    public class ClickBonusUsedEvent : IGameEvent
    {
        public IClickBonus Bonus;
        public Transform BonusTransform;

        public ClickBonusUsedEvent(IClickBonus bonus, Transform bonusTransform)
        {
            Bonus = bonus;
            BonusTransform = bonusTransform;
        }
    }

    /// <summary>
    /// Carries only the spawned bonus GameObject.
    /// </summary>
    public class ClickBonusSpawnEvent : IGameEvent
    {
        public GameObject BonusObject;

        public ClickBonusSpawnEvent(GameObject bonusObject)
        {
            BonusObject = bonusObject;
        }
    }

    /// <summary>
    /// The location is given by name as a string, not as a LocationInfo.
    /// </summary>
    public class TowerBonusActivated : IGameEvent
    {
        public string Location;

        public TowerBonusActivated(string location)
        {
            Location = location;
        }
    }
    
    /// <summary>
    /// No data; the matching complete and error events carry the outcome.
    /// </summary>
    public class SaveStartEvent : IGameEvent
    {
        
    }
    
    /// <summary>
    /// The save is carried as a string, unlike LoadCompleteEvent, which carries a LocationSaveData
    /// object.
    /// </summary>
    public class SaveCompleteEvent : IGameEvent
    {
        public string SaveData;

        public SaveCompleteEvent(string saveData)
        {
            SaveData = saveData;
        }
    }

    /// <summary>
    /// Carries the exception as given.
    /// </summary>
    public class SaveErrorEvent : IGameEvent
    {
        public Exception Error;

        public SaveErrorEvent(Exception error)
        {
            Error = error;
        }
    }

    /// <summary>
    /// No data.
    /// </summary>
    public class LoadStartEvent : IGameEvent
    {
        
    }
    
    /// <summary>
    /// Carries the loaded data as a LocationSaveData object.
    /// </summary>
    public class LoadCompleteEvent : IGameEvent
    {
        public LocationSaveData SaveData;

        public LoadCompleteEvent(LocationSaveData saveData)
        {
            SaveData = saveData;
        }
    }

    /// <summary>
    /// Carries the exception as given.
    /// </summary>
    public class LoadErrorEvent : IGameEvent
    {
        public Exception Error;

        public LoadErrorEvent(Exception error)
        {
            Error = error;
        }
    }

    /// <summary>
    /// Carries only the item id string, while the success and error events carry the StoreItem.
    /// </summary>
    public class PurchaseStartEvent : IGameEvent
    {
        public string ItemId;

        public PurchaseStartEvent(string itemId)
        {
            ItemId = itemId;
        }
    }
    
    /// <summary>
    /// Pairs the store item with the transaction id string.
    /// </summary>
    public class PurchaseSuccessEvent : IGameEvent
    {
        public StoreItem Item;
        public string TransactionId;

        public PurchaseSuccessEvent(StoreItem item, string transactionId)
        {
            Item = item;
            TransactionId = transactionId;
        }
    }
    
    /// <summary>
    /// Reason is Unity IAP's PurchaseFailureReason value.
    /// </summary>
    public class PurchaseErrorEvent : IGameEvent
    {
        public StoreItem Item;
        public PurchaseFailureReason Reason;

        public PurchaseErrorEvent(StoreItem item, PurchaseFailureReason reason)
        {
            Item = item;
            Reason = reason;
        }
    }

    /// <summary>
    /// Screen is readonly, so it is set only by the constructor.
    /// </summary>
    public class PopupShowEvent : IGameEvent
    {
        public readonly Popups Screen;

        public PopupShowEvent(Popups screen)
        {
            Screen = screen;
        }
    }
    
    /// <summary>
    /// Unlike PopupShowEvent, Screen here is writable.
    /// </summary>
    public class PopupHideEvent : IGameEvent
    {
        public Popups Screen;

        public PopupHideEvent(Popups screen)
        {
            Screen = screen;
        }
    }

    /// <summary>
    /// Carries the screen being switched to.
    /// </summary>
    public class MenuScreenShowEvent : IGameEvent
    {
        public MenuScreens NextScreen;

        public MenuScreenShowEvent(MenuScreens nextScreen)
        {
            NextScreen = nextScreen;
        }
    }

    /// <summary>
    /// Pairs the gift with a location name string.
    /// </summary>
    public class GiftActivatedEvent : IGameEvent
    {
        public DailyGift Gift;
        public string Location;

        public GiftActivatedEvent(DailyGift gift, string location)
        {
            Gift = gift;
            Location = location;
        }
    }

    /// <summary>
    /// NeedToShow and ShowNow are separate flags, stored as given.
    /// </summary>
    public class NewWonderEvent : IGameEvent
    {
        public WonderBuilding WonderBuilding;
        public bool NeedToShow;
        public bool ShowNow;
        
        public NewWonderEvent(WonderBuilding wonderBuilding, bool needToShow, bool showNow)
        {
            WonderBuilding = wonderBuilding;
            NeedToShow = needToShow;
            ShowNow = showNow;
        }
    }

    /// <summary>
    /// Carries the loaded scene's name as a string.
    /// </summary>
    public class SceneLoadedEvent : IGameEvent
    {
        public string LoadedSceneName;

        public SceneLoadedEvent(string loadedSceneName)
        {
            LoadedSceneName = loadedSceneName;
        }
    }
    
    /// <summary>
    /// No data.
    /// </summary>
    public class FacebookLoginSuccess : IGameEvent
    {
        public FacebookLoginSuccess()
        {
            
        }
    }

    /// <summary>
    /// Carries one LeaderboardData object in Me.
    /// </summary>
    public class MyPrestigeRatingUpdated : IGameEvent
    {
        public LeaderboardData Me;
        public MyPrestigeRatingUpdated(LeaderboardData me)
        {
            Me = me;
        }
    }
    
    /// <summary>
    /// Carries the OnlineSaveData object by reference.
    /// </summary>
    public class HaveOnlineSavesEvent : IGameEvent
    {
        public OnlineSaveData Save;
        public HaveOnlineSavesEvent(OnlineSaveData save)
        {
            Save = save;
        }
    }

    /// <summary>
    /// Carries the avatar data by reference.
    /// </summary>
    public class AvatarPurchaseEvent : IGameEvent
    {
        public AvatarData AvatarData;

        public AvatarPurchaseEvent(AvatarData avatarData)
        {
            AvatarData = avatarData;
        }
    }
    
    /// <summary>
    /// Same shape as AvatarPurchaseEvent.
    /// </summary>
    public class AvatarSelectEvent : IGameEvent
    {
        public AvatarData AvatarData;

        public AvatarSelectEvent(AvatarData avatarData)
        {
            AvatarData = avatarData;
        }
    }
    
    /// <summary>
    /// Carries the new name string as given.
    /// </summary>
    public class DisplayNameChanged : IGameEvent
    {
        public string NewName;

        public DisplayNameChanged(string newName)
        {
            NewName = newName;
        }
    }

    /// <summary>
    /// Carries a gems count as given.
    /// </summary>
    public class TutorialGemsEvent : IGameEvent
    {
        public int Gems;

        public TutorialGemsEvent(int gems)
        {
            Gems = gems;
        }
    }
    
    /// <summary>
    /// Carries both the previous and the next tab.
    /// </summary>
    public class LocationTabOpenEvent : IGameEvent
    {
        public MenuTabs PrevTab;
        public MenuTabs NextTab;

        public LocationTabOpenEvent(MenuTabs prevTab, MenuTabs nextTab)
        {
            PrevTab = prevTab;
            NextTab = nextTab;
        }
    }

    /// <summary>
    /// Carries only the next state.
    /// </summary>
    public class LocationPopupOpenEvent : IGameEvent
    {
        public LocationUiStates NextState;

        public LocationPopupOpenEvent(LocationUiStates nextState)
        {
            NextState = nextState;
        }
    }

    /// <summary>
    /// No data.
    /// </summary>
    public class X2BoosterUsed : IGameEvent
    {
        public X2BoosterUsed()
        {
        }
    }

    /// <summary>
    /// No data.
    /// </summary>
    public class BannerShowEvent : IGameEvent
    {
        public BannerShowEvent()
        {
        }
    }
    
    /// <summary>
    /// No data.
    /// </summary>
    public class BannerHideEvent : IGameEvent
    {
        public BannerHideEvent()
        {
        }
    }

    /// <summary>
    /// No data.
    /// </summary>
    public class VideoAdLoadedEvent : IGameEvent
    {
        public VideoAdLoadedEvent()
        {
        }
    }
    
    /// <summary>
    /// No data.
    /// </summary>
    public class VideoAdOpenedEvent : IGameEvent
    {
        public VideoAdOpenedEvent()
        {
            
        }
    }
    
    /// <summary>
    /// No data.
    /// </summary>
    public class VideoAdClosedEvent : IGameEvent
    {
        public VideoAdClosedEvent()
        {
            
        }
    }
    
    /// <summary>
    /// Pairs the ad source with a building reference, both as given by the caller.
    /// </summary>
    public class VideoAdRewardEvent : IGameEvent
    {
        public VideoAdSources AdSource;
        public UserBuilding BuildingSource;

        public VideoAdRewardEvent(VideoAdSources adSource, UserBuilding building)
        {
            AdSource = adSource;
            BuildingSource = building;
        }
    }

    /// <summary>
    /// GemsDiff is an int passed by the caller.
    /// </summary>
    public class GemsCheatedEvent : IGameEvent
    {
        public int GemsDiff;
        
        public GemsCheatedEvent(int gemsDiff)
        {
            GemsDiff = gemsDiff;
        }
    }

    /// <summary>
    /// No data.
    /// </summary>
    public class FocusLoosedByAppEvent : IGameEvent
    {
        public FocusLoosedByAppEvent()
        {
        }
    }

    /// <summary>
    /// Unlike the other events, keeps the notification private and reads every property from it on
    /// each access, so nothing is copied at construction.
    /// </summary>
    public class NakamaNotificationEvent : IGameEvent
    {
        private readonly INNotification _notification;

        public NakamaNotificationEvent(INNotification notification)
        {
            _notification = notification;
        }

        /// <summary>
        /// Code is a long.
        /// </summary>
        public long Code => _notification.Code;
        public string Subject => _notification.Subject;
        public string Content => _notification.Content;

        /// <summary>
        /// Parses Content again on every call with Unity's JsonUtility; the result is not cached.
        /// </summary>
        public T ParseContent<T>()
        {
            return JsonUtility.FromJson<T>(_notification.Content);
        }

        public string SenderId => _notification.SenderId;
        /// <summary>
        /// Adds the stored milliseconds to TimeHelper.UnixStartTime, so 1500 gives that start plus
        /// 1.5 seconds. ToUniversalTime leaves a DateTime of Utc kind unchanged and shifts Local or
        /// Unspecified ones by the local offset.
        /// </summary>
        public DateTime CreatedAt => TimeHelper.UnixStartTime.AddMilliseconds(_notification.CreatedAt).ToUniversalTime();
        /// <summary>
        /// Same conversion as CreatedAt, applied to the expiry time.
        /// </summary>
        public DateTime ExpiresAt => TimeHelper.UnixStartTime.AddMilliseconds(_notification.ExpiresAt).ToUniversalTime();
    }
}
