/*
 * Persists one HTML control from a page header as a row in sf_CmsHeaderControl through the Nolics
 * ORMapper, and rebuilds a live ASP.NET control from that row. The constructors record the
 * control's type and tag name. Two of them reject any type that does not derive from HtmlControl.
 * LoadControl later creates the control once and caches it. Each column is held twice, as a
 * current value and as the value last loaded or committed. Loading fills both, commit copies
 * current into committed, and undo copies it back. The owning page is resolved lazily from the
 * PagApp and PageID pair.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Collections.Generic;
using Nolics.ORMapper;
using Nolics.ORMapper.Base;
using Telerik.Utilities;

namespace Telerik.Cms.Data
{
	/// <summary>
	/// Page Header Control
	/// </summary>
	[NObject(TableName="sf_CmsHeaderControl")]
	public class HeaderControl : WebControlBase, IHeaderControl
	{
		#region . HeaderControl Implementation .

		/// <summary>
		/// Gets control variable name
		/// </summary>
		string IHeaderControl.TagName
		{
			// The tag name is a private persisted property, so callers can only read it through
			// this interface, and they cannot change it.
			get { return this.TagName; }
		}

		/// <summary>
		/// Initializes a new instance of the HeaderControl class
		/// for serialization.
		/// </summary>
		public HeaderControl(Type type) : base(type)
		{
			// The type is checked before any state is set, so an unsuitable type fails at
			// construction with ApplicationException.
			this.CheckControlType();
		}

		/// <summary>
		/// Initializes a new instance of the HeaderControl class
		/// by control object.
		/// </summary>
		public HeaderControl(Control control) : base(control)
		{
			this.CheckControlType();
			// The cast cannot fail here, because CheckControlType on the line above has already
			// rejected types that are not HtmlControl subclasses.
			this.TagName = ((HtmlControl)control).TagName;
		}

		/// <summary>
		/// Initializes a new instance of the HeaderControl class
		/// by control tag name.
		/// </summary>
		public HeaderControl(string tagName) : base(typeof(System.Web.UI.HtmlControls.HtmlGenericControl))
		{
			// No type check is needed, because HtmlGenericControl itself derives from HtmlControl.
			this.TagName = tagName;
		}

		/// <summary>
		/// Loads control from type.
		/// </summary>
		public override Control LoadControl()
		{
			// The control is built on the first call only. Later calls return the cached instance
			// without reapplying the attributes.
			if (this.control == null)
			{
				// Generic controls have no fixed tag, so the stored tag name is needed, such as
				// "meta". This is a prefix test, so a TypeName with extra text after the full type
				// name also takes this branch.
				if (this.TypeName.StartsWith(typeof(System.Web.UI.HtmlControls.HtmlGenericControl).FullName))
				{
					this.control = new HtmlGenericControl(this.TagName);
				}
				else
				{
					Type objectType = TypeResolutionService.ResolveType(this.TypeName, true);
					// Activator.CreateInstance needs a public parameterless constructor on the
					// resolved type.
					this.control = (Control)Activator.CreateInstance(objectType);
				}
				// The attributes are applied once, right after creation, and never again on the
				// cached instance.
				this.LoadControlAttributes(this.control);
			}
			return this.control;
		}

		/// <summary>
		/// Test control type.
		/// </summary>
		private void CheckControlType()
		{
			if (!this.ControlType.IsSubclassOf(typeof(HtmlControl)))
			{
				throw new ApplicationException("Header control type is not valid");
			}
		}

		/// <summary>
		/// Gets Custom Attributes list
		/// </summary>
		/// <returns>Custom Attributes list</returns>
		public Dictionary<string, string> GetAttributes()
		{
			Dictionary<string, string> list = new Dictionary<string, string>();
			// With no attributes, an empty dictionary is returned rather than null. Dictionary.Add
			// throws if two attributes have the same name.
			if (this.Attributes.Count > 0)
			{
				foreach (HtmlAttribute attribute in this.Attributes)
				{
					list.Add(attribute.Name, attribute.Value);
				}
			}
			return list;
		}
		#endregion

		#region . Persistence .

		/// <summary>
		/// Each _fld__ field holds the current value, and its _org__ twin holds the value as last
		/// loaded or committed. Save sends both, and undo restores from _org__. The page link has
		/// no twin because it is derived from PagApp and PageID.
		/// </summary>
		private string _fld__PagApp;
		private string _org__PagApp;
		private Guid _fld__PageID;
		private Guid _org__PageID;
		private LinkToValue<PageBase> _fld__Page;
		private int _fld__Ordinal;
		private int _org__Ordinal;
		private string _fld__TagName;
		private string _org__TagName;

		/// <summary>
		/// Initializes a new instance of the HeaderControl class.
		/// </summary>
		public HeaderControl()
		{
			OdbClassHelper.ContructClass(this);
		}

		[StringValue(Length = 50)]
		public virtual string PagApp
		{
			get { return _fld__PagApp; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PagApp", _fld__PagApp, value);
				_fld__PagApp = value;
				FirePropertyChanged("PagApp");
				// Dropping the cached page makes the next read of Page resolve again against the
				// new key. UpdateFK then recomputes FK__Page from both key parts.
				_fld__Page.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(HeaderControl.FK__Page));
			}
		}

		[GuidValue]
		public virtual Guid PageID
		{
			get { return _fld__PageID; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PageID", _fld__PageID, value);
				_fld__PageID = value;
				FirePropertyChanged("PageID");
				_fld__Page.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(HeaderControl.FK__Page));
			}
		}

		[LinkTo(LinkFields = "PagApp,PageID", Indexed = true, Constraint = ConstraintModes.Default)]
		public virtual PageBase Page
		{
			get
			{
				// If either key part is missing (a null app or an empty Guid), the link resolves
				// to null and no lookup is made.
				if (_fld__PagApp == null || _fld__PageID == Guid.Empty)
				{
					_fld__Page.ResolveNull();
				}
				else
				{
					_fld__Page.Resolve(new PageBase.PrimaryKey(((IOdbView)this).Provider, _fld__PagApp, _fld__PageID), this);
				}
				return _fld__Page.Value;
			}
			set
			{
				// The key parts are assigned through their setters, so each one fires its change
				// event, unresolves the link and refreshes the foreign key. The key array is read
				// as the string first and the Guid second, matching LinkFields "PagApp,PageID".
				OdbClassHelper.CheckLinkAssign(this, "Page", _fld__Page, value);
				if (value == null)
				{
					PagApp = null;
					PageID = Guid.Empty;
					return;
				}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				PagApp = (string)keys[0];
				PageID = (Guid)keys[1];
			}
		}

		[IntegerValue]
		public virtual int Ordinal
		{
			get { return _fld__Ordinal; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Ordinal", _fld__Ordinal, value);
				_fld__Ordinal = value;
				FirePropertyChanged("Ordinal");
			}
		}

		[StringValue(Length = 50)]
		private string TagName
		{
			get { return _fld__TagName; }
			set
			{
				OdbClassHelper.CheckAssign(this, "TagName", _fld__TagName, value);
				_fld__TagName = value;
				FirePropertyChanged("TagName");
			}
		}

		protected override void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			base.nn_LoadDSData(serInfo);
			// The false reads fill the current fields and the true reads fill the originals. The
			// same pattern applies to every column below.
			_fld__PagApp = (string)serInfo.GetValue("PagApp", false);
			_org__PagApp = (string)serInfo.GetValue("PagApp", true);
			_fld__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", false));
			_org__PageID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("PageID", true));
			// The loaded key may differ from the one the cached page came from, so the link is
			// cleared.
			_fld__Page.Unresolve();
			_fld__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", false));
			_org__Ordinal = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Ordinal", true));
			_fld__TagName = (string)serInfo.GetValue("TagName", false);
			_org__TagName = (string)serInfo.GetValue("TagName", true);
		}

		protected override void nn_LoadedDSData(GroupLoader loader)
		{
			base.nn_LoadedDSData(loader);
			if (LinkToAttribute.LoadedInGroup(loader, null))
			{
				// Reading Page here runs its getter, which resolves the link, so the page is
				// preloaded when this object is loaded as part of a group.
				LinkToAttribute.PreloadLink(Page);
			}
		}

		protected override void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			base.nn_SaveDSData(serInfo);
			serInfo.SetValue("PagApp", this, _fld__PagApp, _org__PagApp, typeof(string));
			serInfo.SetValue("PageID", this, GuidValueAttribute.ValueToDS(_fld__PageID), GuidValueAttribute.ValueToDS(_org__PageID), typeof(Guid));
			serInfo.SetValue("Ordinal", this, IntegerValueAttribute.ValueToDS(_fld__Ordinal), IntegerValueAttribute.ValueToDS(_org__Ordinal), typeof(int));
			serInfo.SetValue("TagName", this, _fld__TagName, _org__TagName, typeof(string));
		}

		protected override void nn_DeleteObject()
		{
			base.nn_DeleteObject();
		}

		protected override void nn_verifyData()
		{
			base.nn_verifyData();
			// The limit of 50 matches the StringValue lengths declared on PagApp and TagName. Null
			// values pass.
			if (PagApp != null && PagApp.Length > 50)
			{
				throw new LengthException("PagApp", 50);
			}
			if (TagName != null && TagName.Length > 50)
			{
				throw new LengthException("TagName", 50);
			}
		}

		protected override void nn_undo()
		{
			base.nn_undo();
			_fld__PagApp = _org__PagApp;
			_fld__PageID = _org__PageID;
			// Reverting PagApp and PageID can change which page is linked, so the cached page is
			// dropped.
			_fld__Page.Unresolve();
			_fld__Ordinal = _org__Ordinal;
			_fld__TagName = _org__TagName;
		}

		protected override void nn_committed()
		{
			base.nn_committed();
			// Page is not copied because it has no original field. It always follows the key
			// fields.
			_org__PagApp = _fld__PagApp;
			_org__PageID = _fld__PageID;
			_org__Ordinal = _fld__Ordinal;
			_org__TagName = _fld__TagName;
		}

		protected override ObKey nn_GetForeignKey(int index)
		{
			// Index 0 is this class's own foreign key. Higher indexes shift down by one to the
			// base class, so index 1 asks the base for its index 0.
			if (index == 0)
			{
				if (_fld__PagApp == null || _fld__PageID == Guid.Empty)
				{
					// A missing key part produces a null foreign key, the same test the Page
					// getter uses.
					return new HeaderControl.FK__Page(((IOdbView)this).Provider, DBNull.Value);
				}
				return new HeaderControl.FK__Page(((IOdbView)this).Provider, _fld__PagApp, _fld__PageID);
			}
			return base.nn_GetForeignKey(index - 1);
		}

		protected override ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(HeaderControl.FK__Page))
			{
				if (_fld__PagApp == null || _fld__PageID == Guid.Empty)
				{
					return new HeaderControl.FK__Page(((IOdbView)this).Provider, DBNull.Value);
				}
				return new HeaderControl.FK__Page(((IOdbView)this).Provider, _fld__PagApp, _fld__PageID);
			}
			return base.nn_GetForeignKey(keyType);
		}

		/// <summary>
		/// Foreign key to the owning page.
		/// </summary>
		public class FK__Page : ObKey
		{
			private string f__PagApp;
			private Guid f__PageID;

			public FK__Page(OdbDataProvider _provider, string p__PagApp, Guid p__PageID) : base(_provider)
			{
				f__PagApp = p__PagApp;
				f__PageID = p__PageID;
			}

			/// <summary>
			/// Expects the source key's array to hold the app name at 0 and the Guid at 1, the same
			/// order that Keys returns.
			/// </summary>
			public FK__Page(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				f__PagApp = (string)keys[0];
				f__PageID = (Guid)keys[1];
			}

			public FK__Page(OdbDataProvider _provider, DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				// Two keys are equal only when both the app name and the page Guid match.
				return f__PagApp == ((HeaderControl.FK__Page)key).f__PagApp && f__PageID == ((HeaderControl.FK__Page)key).f__PageID;
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(f__PagApp.GetHashCode(), f__PageID.GetHashCode());
			}

			public override object[] Keys()
			{
				// The order is app name then Guid, matching the LinkFields order and the ObKey
				// constructor above.
				object[] keys = new object[2];
				keys[0] = f__PagApp;
				keys[1] = f__PageID;
				return keys;
			}
		}
		#endregion
	}
}
