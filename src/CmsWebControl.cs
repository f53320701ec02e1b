namespace Telerik.Cms.Data
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Web.UI;

	using Nolics.ORMapper.Base;

	/// <summary>
	/// A widget placed on pages: a control stored by type or user control path, with its property
	/// values. Published pages link it through <see cref="CmsWebControlLink"/>, staged pages
	/// through <see cref="StagedControlLink"/>.
	/// </summary>
	[NObject(TableName = "sf_CmsWebControl")]
	public class CmsWebControl : WebControlBase, ICmsWebControl
	{
		#region Construction

		public CmsWebControl()
		{
			OdbClassHelper.ContructClass(this);
		}

		/// <summary>
		/// A widget of the given control type.
		/// </summary>
		public CmsWebControl(Type type)
			: base(type)
		{
			this.IsAscx = false;
		}

		/// <summary>
		/// A widget made of the user control at the given virtual path.
		/// </summary>
		public CmsWebControl(string url)
			: this()
		{
			this.TypeName = url;
			this.IsAscx = true;
		}

		/// <summary>
		/// A widget made of the given control instance; its property values are stored when the
		/// widget is created. A user control is stored by its virtual path.
		/// </summary>
		public CmsWebControl(Control control)
			: base(control)
		{
			UserControl userControl = control as UserControl;
			if (userControl != null && !String.IsNullOrEmpty(userControl.AppRelativeVirtualPath))
			{
				this.TypeName = userControl.AppRelativeVirtualPath;
				this.IsAscx = true;
				// Setting the type name drops the cached instance; this one is still the widget.
				this.control = control;
			}
			else
			{
				this.IsAscx = false;
			}
		}

		#endregion

		#region Non-persistent data

		/// <summary>
		/// The ordinal of the link the widget was last read through.
		/// </summary>
		public int Ordinal { get; set; }

		/// <summary>
		/// The container of the link the widget was last read through.
		/// </summary>
		public string ContainerID { get; set; }

		#endregion

		#region Control

		/// <summary>
		/// Builds the control once (type instance or user control) with its stored property values
		/// and attributes, and returns it.
		/// </summary>
		/// <exception cref="ControlNotResolvedException">The type cannot be resolved.</exception>
		/// <exception cref="System.IO.FileNotFoundException">A file the control needs is missing.</exception>
		public override Control LoadControl()
		{
			if (this.control == null)
			{
				Control instance = (Control)Activator.CreateInstance(this.ControlType);
				if (this.Properties.Count > 0)
				{
					ApplyProperties(instance, this.Properties_static);
				}
				this.LoadControlAttributes(instance);
				this.control = instance;
			}
			return this.control;
		}

		/// <summary>
		/// A deep copy of the widget with a new ID: the same type, name, property values and
		/// attributes, created in the given transaction.
		/// </summary>
		public CmsWebControl Copy(Transaction tran)
		{
			if (tran == null)
			{
				throw new ArgumentNullException("tran");
			}

			CmsWebControl copy = new CmsWebControl();
			copy.ID = Guid.NewGuid();
			copy.TypeName = this.TypeName;
			copy.Name = this.Name;
			copy.IsAscx = this.IsAscx;

			OdbDataProvider provider = ((IOdbView)this).Provider;
			tran.Create(copy, provider);

			for (int i = 0; i < this.Properties.Count; i++)
			{
				this.Properties_static[i].Copy(copy, tran);
			}

			for (int i = 0; i < this.Attributes.Count; i++)
			{
				HtmlAttribute attribute = this.Attributes_static[i].Copy();
				attribute.ControlID = copy.ID;
				tran.Create(attribute, provider);
			}

			return copy;
		}

		/// <summary>
		/// Sets the stored values on the object: a property with children is a complex value whose
		/// own properties are set from them.
		/// </summary>
		private static void ApplyProperties(object target, IList<CmsControlProperty> properties)
		{
			PropertyDescriptorCollection descriptors = TypeDescriptor.GetProperties(target);
			foreach (CmsControlProperty prop in properties)
			{
				if (String.IsNullOrEmpty(prop.Name))
				{
					continue;
				}
				PropertyDescriptor descriptor = descriptors.Find(prop.Name, false);
				if (descriptor == null)
				{
					continue;
				}

				try
				{
					if (prop.Properties.Count > 0)
					{
						object value = descriptor.GetValue(target);
						if (value != null)
						{
							ApplyProperties(value, prop.Properties_static);
						}
					}
					else if (!descriptor.IsReadOnly && prop.Value != null)
					{
						descriptor.SetValue(target, descriptor.Converter.ConvertFromInvariantString(prop.Value));
					}
				}
				catch (Exception)
				{
					// A value the control no longer accepts (changed type or property) is skipped,
					// so the rest of the widget still loads.
				}
			}
		}

		/// <summary>
		/// Stores the property values of the cached control that differ from those of a new
		/// instance as <see cref="CmsControlProperty"/> rows, nested for complex values.
		/// </summary>
		private void SaveProperties(Transaction tran, OdbDataProvider provider)
		{
			object defaults = null;
			try
			{
				defaults = Activator.CreateInstance(this.control.GetType());
			}
			catch (Exception)
			{
				// Without a fresh instance the properties' own defaults decide.
			}

			SaveProperties(tran, provider, this, this.control, defaults, 0);
		}

		private static void SaveProperties(Transaction tran, OdbDataProvider provider, IPropertiesContainer parent, object source, object defaults, int depth)
		{
			foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(source))
			{
				if (!descriptor.IsBrowsable || descriptor.SerializationVisibility == DesignerSerializationVisibility.Hidden)
				{
					continue;
				}

				bool complexValue = descriptor.SerializationVisibility == DesignerSerializationVisibility.Content;
				if (!complexValue && descriptor.IsReadOnly)
				{
					continue;
				}

				object value;
				object defaultValue = null;
				try
				{
					value = descriptor.GetValue(source);
					if (defaults != null)
					{
						defaultValue = descriptor.GetValue(defaults);
					}
				}
				catch (Exception)
				{
					continue;
				}

				if (complexValue)
				{
					// A complex value (a font, a style): its own properties are stored below a
					// row named after it. Collections are not stored.
					if (value == null || value is IEnumerable || depth >= 2)
					{
						continue;
					}
					CmsControlProperty complex = parent.CreateNewProperty();
					complex.Name = descriptor.Name;
					foreach (PropertyDescriptor child in TypeDescriptor.GetProperties(value))
					{
						if (ShouldStore(child, value, defaultValue))
						{
							tran.Create(complex, provider);
							SaveProperties(tran, provider, complex, value, defaultValue, depth + 1);
							break;
						}
					}
					continue;
				}

				if (value == null)
				{
					continue;
				}
				if (defaults != null ? object.Equals(value, defaultValue) : !descriptor.ShouldSerializeValue(source))
				{
					continue;
				}

				TypeConverter converter = descriptor.Converter;
				if (converter == null || !converter.CanConvertTo(typeof(string)) || !converter.CanConvertFrom(typeof(string)))
				{
					continue;
				}

				string text;
				try
				{
					text = converter.ConvertToInvariantString(value);
				}
				catch (Exception)
				{
					continue;
				}

				CmsControlProperty prop = parent.CreateNewProperty();
				prop.Name = descriptor.Name;
				prop.Value = text;
				tran.Create(prop, provider);
			}
		}

		/// <summary>
		/// True when the simple property of <paramref name="source"/> has a value to store.
		/// </summary>
		private static bool ShouldStore(PropertyDescriptor descriptor, object source, object defaults)
		{
			if (!descriptor.IsBrowsable || descriptor.IsReadOnly || descriptor.SerializationVisibility != DesignerSerializationVisibility.Visible)
			{
				return false;
			}
			try
			{
				object value = descriptor.GetValue(source);
				if (value == null)
				{
					return false;
				}
				if (defaults != null)
				{
					return !object.Equals(value, descriptor.GetValue(defaults));
				}
				return descriptor.ShouldSerializeValue(source);
			}
			catch (Exception)
			{
				return false;
			}
		}

		#endregion

		#region Persistent data

		private string _fld__Name;
		private string _org__Name;
		private bool _fld__IsAscx;
		private bool _org__IsAscx;
		private Relation__PageLinks _fld__PageLinks;
		private Relation__StagedLinks _fld__StagedLinks;

		[StringValue(Length = 50)]
		public virtual string Name
		{
			get { return _fld__Name; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Name", _fld__Name, value);
				_fld__Name = value;
				FirePropertyChanged("Name");
			}
		}

		/// <summary>
		/// True when <see cref="WebControlBase.TypeName"/> is the virtual path of a user control.
		/// </summary>
		[BooleanValue]
		public virtual bool IsAscx
		{
			get { return _fld__IsAscx; }
			set
			{
				OdbClassHelper.CheckAssign(this, "IsAscx", _fld__IsAscx, value);
				_fld__IsAscx = value;
				FirePropertyChanged("IsAscx");
			}
		}

		/// <summary>
		/// The links of published pages to this widget.
		/// </summary>
		[RelationTo(Transient = true, ChildLinkProperty = "Control")]
		public virtual Relation__PageLinks PageLinks
		{
			get
			{
				if (_fld__PageLinks == null)
				{
					_fld__PageLinks = new Relation__PageLinks(this, "Control", false);
				}
				_fld__PageLinks.DoAutoRefresh(new CmsWebControlLink.FK__Control(((IOdbClass)this).GetPrimaryKey()));
				return _fld__PageLinks;
			}
		}

		public virtual Relation__PageLinks PageLinks_static
		{
			get
			{
				if (_fld__PageLinks == null)
				{
					_fld__PageLinks = new Relation__PageLinks(this, "Control", false);
				}
				return _fld__PageLinks;
			}
		}

		/// <summary>
		/// The links of staged pages to this widget.
		/// </summary>
		[RelationTo(Transient = true, ChildLinkProperty = "Control")]
		public virtual Relation__StagedLinks StagedLinks
		{
			get
			{
				if (_fld__StagedLinks == null)
				{
					_fld__StagedLinks = new Relation__StagedLinks(this, "Control", false);
				}
				_fld__StagedLinks.DoAutoRefresh(new StagedControlLink.FK__Control(((IOdbClass)this).GetPrimaryKey()));
				return _fld__StagedLinks;
			}
		}

		public virtual Relation__StagedLinks StagedLinks_static
		{
			get
			{
				if (_fld__StagedLinks == null)
				{
					_fld__StagedLinks = new Relation__StagedLinks(this, "Control", false);
				}
				return _fld__StagedLinks;
			}
		}

		/// <summary>
		/// Creates the widget in the transaction. A control instance already built or given is
		/// stored with it: its property values become <see cref="CmsControlProperty"/> rows.
		/// </summary>
		public override void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			base.Create(tran, provider, cache);

			if (this.control != null)
			{
				this.SaveProperties(tran, provider);
			}
		}

		/// <summary>
		/// Deleting the widget also deletes its properties, its attributes and every page link to
		/// it, in the same transaction.
		/// </summary>
		public override void DeleteObject()
		{
			base.DeleteObject();

			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (tran == null)
			{
				return;
			}

			if (this.PageLinks.Count > 0)
			{
				List<CmsWebControlLink> links = new List<CmsWebControlLink>(this.PageLinks_static);
				foreach (CmsWebControlLink link in links)
				{
					if (((IOdbClass)link).CurrentTransaction == null)
					{
						tran.Join(link);
					}
					if (((IOdbClass)link).CurrentTransaction == tran)
					{
						link.Delete();
					}
				}
			}

			if (this.StagedLinks.Count > 0)
			{
				List<StagedControlLink> links = new List<StagedControlLink>(this.StagedLinks_static);
				foreach (StagedControlLink link in links)
				{
					if (((IOdbClass)link).CurrentTransaction == null)
					{
						tran.Join(link);
					}
					if (((IOdbClass)link).CurrentTransaction == tran)
					{
						link.Delete();
					}
				}
			}
		}

		protected override void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			base.nn_LoadDSData(serInfo);
			_fld__Name = (string)serInfo.GetValue("Name", false);
			_org__Name = (string)serInfo.GetValue("Name", true);
			_fld__IsAscx = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsAscx", false));
			_org__IsAscx = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsAscx", true));
			_fld__PageLinks = new Relation__PageLinks(this, "Control", false);
			_fld__StagedLinks = new Relation__StagedLinks(this, "Control", false);
		}

		protected override void nn_LoadedDSData(GroupLoader loader)
		{
			base.nn_LoadedDSData(loader);
			PageLinks_static.LoadRelation2(loader, new CmsWebControlLink.FK__Control(((IOdbClass)this).GetPrimaryKey()), null);
			StagedLinks_static.LoadRelation2(loader, new StagedControlLink.FK__Control(((IOdbClass)this).GetPrimaryKey()), null);
		}

		protected override void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			base.nn_SaveDSData(serInfo);
			serInfo.SetValue("Name", this, _fld__Name, _org__Name, typeof(string));
			serInfo.SetValue("IsAscx", this, BooleanValueAttribute.SaveAsBool(_fld__IsAscx), BooleanValueAttribute.SaveAsBool(_org__IsAscx), typeof(bool));
		}

		protected override void nn_DeleteObject()
		{
			base.nn_DeleteObject();
			PageLinks.CheckDelete(new CmsWebControlLink.FK__Control(((IOdbClass)this).GetPrimaryKey()), "Control");
			StagedLinks.CheckDelete(new StagedControlLink.FK__Control(((IOdbClass)this).GetPrimaryKey()), "Control");
		}

		protected override void nn_verifyData()
		{
			base.nn_verifyData();
			if (Name != null && Name.Length > 50)
			{
				throw new LengthException("Name", 50);
			}
		}

		protected override void nn_undo()
		{
			base.nn_undo();
			_fld__Name = _org__Name;
			_fld__IsAscx = _org__IsAscx;
		}

		protected override void nn_committed()
		{
			base.nn_committed();
			_org__Name = _fld__Name;
			_org__IsAscx = _fld__IsAscx;
		}

		protected override ObKey nn_GetForeignKey(int index)
		{
			return base.nn_GetForeignKey(index);
		}

		protected override ObKey nn_GetForeignKey(Type keyType)
		{
			return base.nn_GetForeignKey(keyType);
		}

		public class Relation__PageLinks : Relation<CmsWebControlLink>
		{
			public Relation__PageLinks(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}

		public class Relation__StagedLinks : Relation<StagedControlLink>
		{
			public Relation__StagedLinks(IOdbClass parent, string linkProperty, bool fLoaded)
				: base(parent, linkProperty, fLoaded)
			{
			}
		}

		#endregion
	}
}
