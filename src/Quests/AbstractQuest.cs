/*
 * Base class for quests. Init stores the quest data, the completion state and the event manager.
 * Subclasses define Unlocked and CanFinish. Finish marks the quest completed once and raises
 * QuestCompleteEvent.
 */
using UnityEngine;
using Utils;
using Events;

namespace Quests
{
    public abstract class AbstractQuest : MonoBehaviour
    {
        protected EventManager _eventManager;
        public QuestData Data;
        public bool Completed { get; private set; }

        /// <summary>
        /// Must run before Finish, which uses the event manager set here.
        /// </summary>
        public virtual void Init(QuestData questData, bool completed)
        {
            _eventManager = PersistentSingleton<EventManager>.Instance;
            Data = questData;
            Completed = completed;
        }

        /// <summary>
        /// Разблокирован ли квест для исполнения
        /// </summary>
        public abstract bool Unlocked { get; }
        /// <summary>
        /// Выполнены ли условия квеста для сдачи
        /// </summary>
        public abstract bool CanFinish { get; }

        public virtual void Finish()
        {
            // An already completed or unfinishable quest only logs an error and stays unchanged.
            if (Completed || !CanFinish)
            {
                Debug.LogErrorFormat("Can't finish quest: {0}", Data.LocalizedText);
                return;
            }

            Completed = true;
            _eventManager.TriggerEvent(new QuestCompleteEvent(this));
        }
    }
}
