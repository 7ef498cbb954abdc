/*
 * Listens for NewWonderEvent and queues the wonder-received popup through MainUiSystem. The
 * event's building is passed to the panel in the popup callback.
 */
using Enums;
using Events;
using UnityEngine;
using Utils;

namespace UI
{
    public class WonderPopupObserver : PersistentSingleton<WonderPopupObserver>
    {    
        public MiracleSimplePanel WonderPanel;
	
        private EventManager _eventManager;
	
        private void OnEnable()
        {
            // If no panel is assigned, looks it up by object name. GameObject.Find only finds
            // active objects, so the field can stay null.
            if(WonderPanel == null)
            {
                GameObject go = GameObject.Find("GetWonder_Popup");
                if(go != null)
                    WonderPanel = go.GetComponent<MiracleSimplePanel>();
            }
        
            _eventManager = PersistentSingleton<EventManager>.Instance;
            _eventManager.AddListener<NewWonderEvent>(OnNewWonder);								
        }	
    
        private void OnDisable()
        {       
            // Skips removal when OnEnable never reached the point of storing the event manager.
            if (_eventManager == null) return;
            _eventManager.RemoveListener<NewWonderEvent>(OnNewWonder);		        
        }    
    
        private void OnNewWonder(NewWonderEvent e)
        {
            if(e.NeedToShow)
            {
                // Events with NeedToShow false are dropped. The popup is added at the end of the
                // queue, and its second argument is the negated ShowNow.
                MainUiSystem.Instance.AddPopupAsLast(Popups.WonderReceived, !e.ShowNow, null, () => 
                {
                    WonderPanel.SetBuilding(e.WonderBuilding);
                });
            }
        }
    }
}
