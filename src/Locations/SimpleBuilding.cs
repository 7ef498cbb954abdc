/*
 * Stores a placed building's identity and display data: name, localization term and menu icon. It
 * also caches its isometric object, child sprite renderer and collider, each looked up on first
 * use. Because it runs in edit mode, OnEnable also fills a missing icon and name in the editor.
 * SetLocation records which location the building belongs to.
 */
using UnityEngine;
using I2.Loc;

namespace Locations
{
	/// <summary>
	/// Простейшее здание с иконкой для меню магазина
	/// </summary>
	[RequireComponent(typeof (IsoTools.IsoObject))]
	[ExecuteInEditMode]
	public class SimpleBuilding : MonoBehaviour, IBuilding
	{
		/// <summary>
		/// If this is left empty, OnEnable fills it with the object's name.
		/// </summary>
		[SerializeField]
		private string _name;
		[TermsPopup]
		[Tooltip("Название строения для локализации")]
		public string NameTerm;
		[Tooltip("Иконка строения для меню")]
		public Sprite Icon;

		public string Name
		{
			get { return _name; }
			set { _name = value; }
		}

        /// <summary>
        /// Looked up among the children on first use. While nothing is found, the lookup is
        /// repeated on every access.
        /// </summary>
        private Collider2D _collider2D;
		public IsoTools.IsoObject IsoObject
		{
			get
			{
				if (_isoObject == null)
				{
					_isoObject = GetComponent<IsoTools.IsoObject>();
				}
				return _isoObject;
			}
		}

	    private IsoTools.IsoObject _isoObject;

		public SpriteRenderer Renderer
		{
			get
			{
				if (_renderer == null)
				{
					_renderer = GetComponentInChildren<SpriteRenderer>();
				}
				return _renderer;
			}
		}

		private SpriteRenderer _renderer;

		public Collider2D Collider
		{
			get
			{
				if (_collider2D == null)
				{
					_collider2D = GetComponentInChildren<Collider2D>();
				}
				return _collider2D;
			}
		}


		[SerializeField]
		private bool _isMovable = true;

		/// <summary>
		/// Доступно ли это здание для перемещения?
		/// </summary>
		public bool IsMovable
		{
			get { return _isMovable; }
		}


		public LocationInfo Location { get; private set; }

		public string DisplayName
		{
			// The translation is looked up on every read, so it follows the current language.
			get { return LocalizationManager.GetTermTranslation(NameTerm); }
		}

		protected virtual void OnEnable()
		{
			if (Icon == null)
			{
				// A missing icon is taken from the first SpriteRenderer found on the object or its
				// children.
				Icon = GetComponentInChildren<SpriteRenderer>().sprite;
			}

			if (string.IsNullOrEmpty(Name))
			{
				Name = gameObject.name;
			}
		}

		public void SetLocation(LocationInfo locationInfo)
		{
			Location = locationInfo;
		}

		public void FitSpriteToGrid()
		{
			// The child sprite is scaled evenly in x and y by this fixed factor and centred on the
			// object.
			const float sizeByGrid = 0.74963397f;

			Renderer.transform.localScale = new Vector3(sizeByGrid, sizeByGrid, 1);
			Renderer.transform.localPosition = Vector3.zero;
		}


		#region Unity interface
		/// <summary>
		/// Explicit interface member that exposes the Unity gameObject through IBuilding.
		/// </summary>
		GameObject IBuilding.gameObject
		{
		    get
			{
                return gameObject;
			}
		}
		#endregion
	}
}
