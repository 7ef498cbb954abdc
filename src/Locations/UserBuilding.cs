/*
 * Central building class. It reads its bonus type from the shared building parameters and gives
 * typed access to the upgrade, passive-income and modifier components. Only the component that
 * matches the bonus type is returned, and in play mode a missing one is added in Awake. When
 * enabled in the scene named "Location", it registers with the buildings overlay, and it
 * unregisters when disabled.
 */
using Enums;
using Events;
using I2.Loc;
using Locations;
using UnityEngine;
using Utils;
using System;
using Gamelogic.Extensions;
using Saves;
using UI.LocationTabs;
using UnityEngine.SceneManagement;

namespace Locations
{
    /// <summary>
    /// Центральный класс здания: тип бонуса и доступ к компонентам улучшения,
    /// пассивного дохода и модификатора
    /// </summary>
    [RequireComponent(typeof (BuildingUpgrading))]
    public class UserBuilding : SimpleBuilding
    {
	    private BonusType _bonusType;
		/// <summary>
		/// A separate flag is needed because the enum field always holds some value, even before it
		/// is loaded.
		/// </summary>
		private bool _bonusTypeLoaded;
		private BuildingUpgrading _upgrading;
		private PassiveIncome _passiveIncome;
		private Modificator _modificator;
		[TermsPopup]
		public string BonusDescriptionTerm;
	    [TermsPopup]
	    public string Level0DescriptionTerm;

		public bool IsMiracle;

		public BonusType BonusType
		{
			get
			{
				if (!_bonusTypeLoaded)
				{
					// Awake asks before OnEnable has given an unnamed building its object's name.
					_bonusType =  PersistentSingleton<DataShareSystem>.Instance.BuidingParameters.GetByName(string.IsNullOrEmpty(Name) ? gameObject.name : Name).BonusType;
					_bonusTypeLoaded = true;
				}
				return _bonusType;
			}
		}

	    public BuildingUpgrading UpgradeComponent
	    {
		    get
		    {
				if (_upgrading == null)
				{
					_upgrading = GetComponent<BuildingUpgrading>();
				}
				return _upgrading;
			}
	    }

		/// <summary>
		/// Returns null for any other bonus type, even if a PassiveIncome component is attached.
		/// </summary>
		public PassiveIncome PassiveComponent
		{
			get
			{
				if (BonusType == BonusType.PassiveIncome)
				{
					if (_passiveIncome == null)
					{
						_passiveIncome = GetComponent<PassiveIncome>();
					}
					return _passiveIncome;
				}
				return null;
			}
		}

	    public Modificator ModificatorComponent
	    {
		    get
		    {
				if (BonusType == BonusType.Modifier)
				{
					if (_modificator == null)
					{
						// Takes the first Modificator that is not an AutoCollectModifier. If there
						// are only those, the field stays null and the search runs again on the
						// next access.
						var mods = GetComponents<Modificator>();
					    foreach (var mod in mods)
					    {
					        if ((mod is AutoCollectModifier))
					        {
                                continue;
					        }

                            _modificator = mod;
					        break;
					    }
					}
					return _modificator;
				}
				return null;
			}
		}

		/// <summary>
		/// Добывает константу с описанием бонуса из локализации
		/// </summary>
		public string BonusDescription
		{
			get
			{
			    // An empty level-0 term is replaced by the general bonus term, so level 0 shows
			    // that description instead.
			    if (string.IsNullOrEmpty(Level0DescriptionTerm))
			    {
			        Level0DescriptionTerm = BonusDescriptionTerm;
			    }

				return ScriptLocalization.Get(UpgradeComponent.Level == 0 ? Level0DescriptionTerm : BonusDescriptionTerm);
			}
		}

		/// <summary>
		/// Уровень здания на указанный момент
		/// </summary>
		public int GetLevel(DateTime time)
		{
			return UpgradeComponent.GetLevel(time);
		}

		protected virtual void Awake()
		{
            // Outside play mode no components are added.
            if (!Application.isPlaying)
            {
                return;
            }

			// Adds the component the bonus type calls for when none matching is found.
			if (BonusType == BonusType.PassiveIncome && PassiveComponent == null)
			{
				_passiveIncome = gameObject.AddComponent<PassiveIncome>();
			}
            if (BonusType == BonusType.Modifier && ModificatorComponent == null)
            {
                _modificator = gameObject.AddComponent<Modificator>();
            }
		}

	    private BuildingsOverlaySystem _overlay;

	    protected override void OnEnable()
	    {
		    base.OnEnable();
			
			// Registers only in the scene named "Location". OnDisable unregisters only if the
			// overlay was stored.
			if (SceneManager.GetActiveScene().name == "Location")
			{
				_overlay = Singleton<BuildingsOverlaySystem>.Instance;

			    if (_overlay != null)
			    {
			        _overlay.AddBuilding(this);
			    }
		    }
	    }

	    private void OnDisable()
	    {
		    if (_overlay != null)
		    {
			    _overlay.RemoveBuilding(this);
		    }
	    }
	}
}
