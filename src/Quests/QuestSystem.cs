using System.Collections.Generic;
using System.Reflection;
using Events;
using UnityEngine;
using Utils;

namespace Quests
{
    /// <summary>
    /// Система квестов по достижению целей
    /// </summary>
    public class QuestSystem : PersistentSingleton<QuestSystem>
    {
        /// <summary>
        /// Хранить ссылку здесь на квест лист
        /// </summary>
        public QuestList QuestList;

        /// <summary>
        /// Список всех квестов в игре
        /// </summary>
        public List<AbstractQuest> AllQuests;

        /// <summary>
        /// Активные квесты
        /// </summary>
        public List<AbstractQuest> ActiveQuests;

        /// <summary>
        /// Кол-во активных квестов
        /// </summary>
        public const int ActiveQuestsCount = 3;

        /// <summary>
        /// Завершенные квесты
        /// </summary>
        private List<string> _completedQuests;

        /// <summary>
        /// Путь до квест листа
        /// </summary>
        private const string QuestListPath = "QuestList";

        /// <summary>
        /// Кэшируем ссылку на листенер
        /// </summary>
        private EventManager _eventManager;

        /// <summary>
        /// The three lists are created here, before any Init call; Init and SelectActiveQuests
        /// assume they are non-null.
        /// </summary>
        public override void Awake()
        {
            base.Awake();
            ActiveQuests = new List<AbstractQuest>();
            AllQuests = new List<AbstractQuest>();
            _completedQuests = new List<string>();

            // A QuestList assigned in the inspector takes precedence; the "QuestList" resource is
            // loaded only when none was set.
            if (QuestList == null)
            {
                QuestList = ResourceLoader.GetData<QuestList>(QuestListPath);
            }
        }

        private void OnEnable()
        {
            // Subscribes while enabled, so active quests are rebuilt whenever a QuestCompleteEvent
            // is raised.
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<QuestCompleteEvent>(OnQuestComplete);
        }

        private void OnDisable()
        {

            // проверяем на null, при закрытии приложения начинается перечисление компонентов
            // и попытка снять подписку с ивент листенера, что вызывает ошибку
            if (_eventManager == null)
            {
                return;
            }
            _eventManager.RemoveListener<QuestCompleteEvent>(OnQuestComplete);
        }

        private void OnQuestComplete(QuestCompleteEvent questCompleteEvent)
        {
            SelectActiveQuests();
        }

        /// <summary>
        /// Подгружаем квесты юзера
        /// </summary>
        /// <param name="completedQuests">Завершенные квесты</param>
        public void Init(string[] completedQuests)
        {
            // Init may run more than once, so both lists are reset first. Quest objects made by an
            // earlier call remain children of this object.
            AllQuests.Clear();
            _completedQuests.Clear();

            foreach (var quest in completedQuests)
            {
                _completedQuests.Add(quest);
            }

            foreach (QuestData questData in QuestList.Quests.Array)
            {
                // Each quest gets its own child GameObject named after TargetScript. The type is
                // looked up as "Quests." plus that name in this assembly, so the script's class
                // must live in the Quests namespace under exactly that name.
                GameObject questObj = new GameObject(questData.TargetScript.name);
                questObj.transform.position = Vector3.zero;
                questObj.transform.SetParent(transform);
                var questType = Assembly.GetExecutingAssembly().GetType("Quests." + questData.TargetScript.name);
                AbstractQuest quest = questObj.AddComponent(questType) as AbstractQuest;

                // If the type is missing or not an AbstractQuest, the entry is logged and skipped,
                // and the child object is left in place.
                if (quest == null)
                {
                    UnityEngine.Debug.LogErrorFormat("{0} is not a quest", questData.TargetScript.name);
                    continue;
                }

                AllQuests.Add(quest);
                // Completion is matched by SystemName against the saved strings, so renaming a
                // SystemName loses that quest's saved progress.
                quest.Init(questData, _completedQuests.Contains(questData.SystemName));
            }

            // Выбираем активные квесты
            SelectActiveQuests();
        }

        /// <summary>
        /// Отбираем активные квесты
        /// </summary>
        private void SelectActiveQuests()
        {
            // чистим активные квесты
            ActiveQuests.Clear();

            // добавляем первые активные квесты, на их основе будем рисовать
            foreach (AbstractQuest quest in AllQuests)
            {
                // Keeps list order, so the earliest unlocked, unfinished quests in the asset
                // become active, at most ActiveQuestsCount.
                if (quest.Completed || !quest.Unlocked)
                    continue;
                ActiveQuests.Add(quest);

                if (ActiveQuests.Count == ActiveQuestsCount)
                    break;
            }
        }

        /// <summary>
        /// Возвращает кол-во квестов, которые можно завершить
        /// </summary>
        /// <returns>Кол-во квестов, которые можно завершить</returns>
        public int GetCanFinishCount()
        {
            // Counts only active quests, so the result is between 0 and 3.
            var count = 0;
            foreach (var quest in ActiveQuests)
            {
                if (quest.CanFinish)
                {
                    count++;
                }
            }
            return count;
        }
    }
}
