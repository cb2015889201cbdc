using System;
using System.Collections.Generic;
using System.Linq;
using IssuesProvider;
using IssuesProvider.IrsModel;

namespace IssuesPresentation.FormRender
  {
  public class LabeledControlVM : Utils.PropertyObservable
    {
    IssueViewModel    _dataConext;
    string            _displayLabel;
    object            _value;
    
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="elementId">property name</param>
    public LabeledControlVM (string elementId)
      {
      ElementId = elementId;
      }

    /// <summary>
    /// Reference pointer to the hosting issue.
    /// </summary>
    public IssueViewModel DataConext
      {
      get
        {
        return _dataConext; 
        }
      set
        {
        _dataConext = value;
        // Reloading needs a non-null context whenever ValueBinding is set, since the issue
        // instance is read through it.
        RevertValueFromSource();
        if (! string.IsNullOrEmpty (ListItemsRaw))
          OnPropertyChanged (Utils.PropertySupport.ExtractPropertyName (() => ListItems)); // ListItems need to be updated after data context becomes available.
        }
      }

    /// <summary>
    /// Binding information, which can be used to bind data to the labeled control.
    /// </summary>
    public PropertyBinding ValueBinding {get; set;}

    /// <summary>
    /// Element id
    /// </summary>
    public string ElementId {get; private set; }

    /// <summary>
    /// Labeled control type (DateTimePicker, TextBox, etc)
    /// </summary>
    public string Type {get; set;}

    /// <summary>
    /// Dispaly label.
    /// </summary>
    public string DisplayLabel
      {
      get
        {
        // Subject and Closed always use localized labels instead of the XML label.
        if ((null != ValueBinding) && (ValueBinding.PropertyName == "Subject"))
          return LocalizedStrings.Subject_c;
        if ((null != ValueBinding) && (ValueBinding.PropertyName == "Closed"))
          return LocalizedStrings.Closed;
        return _displayLabel;
        } 
      set
        {
        _displayLabel = value;
        }
      }

    /// <summary>
    /// Current associated value.
    /// </summary>
    public object Value
      {
      get
        {
        return _value; 
        }
      set
        {
        // Any assignment, even of the same value, marks the issue as edited.
        _value = value; 
        if (null != DataConext)
          DataConext.HaveEditingChanges = true; 
        OnPropertyChanged (Utils.PropertySupport.ExtractPropertyName (() => Value));
        }
      }

    /// <summary>
    /// Copy the value from the associated PropertyBinding instance.
    /// </summary>
    public void RevertValueFromSource()
      {
      if (null == ValueBinding)
        return;
      // Writes the field rather than Value, so loading does not mark the issue as edited.
      _value = ValueBinding.GetValue (DataConext.Issue.Instance);
      DataConext.HaveEditingChanges = false;
      OnPropertyChanged (Utils.PropertySupport.ExtractPropertyName (()=>Value));
      }

    /// <summary>
    /// Pass the current value into to the associated PropertyBinding instance.
    /// </summary>
    public void UpdateValueSource()
      {
      if (null == ValueBinding)
        return;
      object curVal = ValueBinding.GetValue (DataConext.Issue.Instance);
      // == on object compares references. The early return applies only when both values are null
      // or are the same instance; boxed numbers are always written.
      if ( curVal == Value)
        return;
      DataConext.HaveEditingChanges = false;
      // Marks the issue model as changed so the save picks up the new value.
      DataConext.IsModified = true; // Issue model needs to know that it was changed.
      ValueBinding.SetValue (DataConext.Issue.Instance, Value);
      }

    /// <summary>
    /// List items listed in XML form. Varieties include a list of literal values, designated by '[' and closed by ']',
    /// with items separated by quotes (use ':' to designate users or issue categories) or as a GREL query. 
    /// </summary>
    public string ListItemsRaw {get; set;}
    
    public List<string> ListItems
      {
      get 
        {
        // Only this exact query text is recognised; it yields the project users' emails. Any other
        // text is parsed as a literal list.
        if (ListItemsRaw == ":ProjectMembers[ProjectId='_']{Email:asc}.Email" && null != DataConext)
          return DataConext.Issue.Project.Users.Select (u => u.Email).ToList();
        // Strip off [  and  ]
        var list = ListItemsRaw.Trim (new char[] {'[', ']' });
        
        // Decompose the array
        return list.Split (',').Select (itm=>itm.Trim (new char[] {'"'})).ToList();
        }
      }
    }
  #region Support for GREL queries in the form of editor definition files
  /// <summary>
  /// Binding map from form definition.
  /// </summary>
  public class BindingMap
    {
    /// <summary>
    /// Creates the binding element for the element dirived from the XML file..
    /// </summary>
    public PropertyBinding CreateElementBinding (string elmId)
      {
      string bindStr;
      // Null for an element with no DataBinding.
      if (ElementToProperty.TryGetValue (elmId, out bindStr))
        return new PropertyBinding (bindStr);
      return null;
      }

    /// <summary>
    /// Maps located element id to the proprty in the class.
    /// </summary>
    public Dictionary<string, string> ElementToProperty = new Dictionary<string,string>();

    }
  /// <summary>
  /// On element to property binding.
  /// </summary>
  public class PropertyBinding
    {
    private readonly string _classPropertyName;
    private readonly string _propertyName;
    
    /// <summary>
    /// Constructor..
    /// </summary>
    public PropertyBinding (string classPropertName)
      {
      _classPropertyName = classPropertName;
      // Keeps the text after the first '.', e.g. "Issue.Subject" gives "Subject". A name without
      // '.' throws.
      _propertyName = _classPropertyName.Split ('.')[1];
      }

    /// <summary>
    /// Retrieves the value from the instance.
    /// </summary>
    public object GetValue (Instance instance)
      {
      object val;
      // A missing property yields null.
      instance.properties.TryGetValue (_propertyName, out val);
      return val;
      }

    /// <summary>
    /// Sets the value for the instance.
    /// </summary>
    public void SetValue (Instance instance, object value)
      {
      // The indexer adds the property if absent.
      instance.properties[_propertyName] = value;
      }

    /// <summary>
    /// Datatype associated with the property defined in the schema.
    /// </summary>
    public Type DataType
      {
      get
        {
        Type type;
        // Looked up by the full class-qualified name; unknown names default to string.
        if (!SchemaTypesMap.PropNameToType.TryGetValue (_classPropertyName, out type))
          type = typeof (string);
        return type;
        }
      }

    /// <summary>
    /// Piece of the full class name describing only the property name.
    /// </summary>
    public string PropertyName
      {
      get
        {
        return _propertyName;
        }
      }
    }
  #endregion Support for GREL queries in the form of editor definition files
  }
