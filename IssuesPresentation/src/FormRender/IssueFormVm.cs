/*
 * Turns a form definition XML into editor view models for one issue and drives the save, revert,
 * comment and attachment commands of the editor pane. The constructor starts a background task
 * that first maps each form element id to a property binding and then builds one labeled editor
 * per control. Setting IssueViewModel waits for that task, hands the issue to each editor, and
 * refills the list of editors holding non-empty strings on the application dispatcher. It also
 * recreates every command. Attachments get a numeric suffix one above the highest already used for
 * the same name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;
using IssuesPresentation.Controls;
using IssuesPresentation.Utils;
using IssuesProvider;
using IssuesProvider.IrsClient;
using IssuesProvider.IrsModel;

namespace IssuesPresentation.FormRender
  {
  /// <summary>
  /// View model for the editor pane.
  /// </summary>
  public class IssueFormVm : PropertyObservable
    {
    #region private details

    private readonly FormDefinition        _formDef;
    private BindingMap                     _bindingsMap;
    /// <summary>
    /// Task that builds the binding map and then the editors; the IssueViewModel setter continues
    /// on it so editors exist before they receive data.
    /// </summary>
    private readonly System.Threading.Tasks.Task  _initEditors;
    /// <summary>
    /// Shared delegates passed to List.ForEach by the revert and save commands.
    /// </summary>
    private static Action<LabeledControlVM>    _revertHandler       = (pe) => pe.RevertValueFromSource();
    private static Action<LabeledControlVM>    _updateSourceHandler = (pe) => pe.UpdateValueSource();
    private IssueViewModel                 _issueViewModel;
    /// <summary>
    /// Kept in a field so the same delegate instance can be unsubscribed when the issue view model
    /// is replaced.
    /// </summary>
    private PropertyChangedEventHandler    _modelPropertyChanged;
    private ObservableCollection<LabeledControlVM> 
                                         _propertyWithValues = new ObservableCollection<LabeledControlVM>();

    #endregion

    /// <summary>
    ///  Constructor that builds the editors for a form definition.
    /// </summary>
    /// <param name="formDef">form definition</param>
    public IssueFormVm (FormDefinition formDef)
      {
      _formDef = formDef;
      _modelPropertyChanged = (sender, e) =>
                                {
                                // Only CanSave changes matter here; the save and revert commands
                                // are re-queried through the application dispatcher.
                                if (e.PropertyName == PropertySupport.ExtractPropertyName (() => IssueViewModel.CanSave))
                                  if (null != IssueViewModel) IssueViewModel.IssuesListViewModel.CurrentApp.Dispatcher.Invoke (() =>
                                                                            {
                                                                            SaveCmd.RaiseCanExecuteChanged();
                                                                            RevertCmd.RaiseCanExecuteChanged();
                                                                            });
                                };
      // The binding map must be built before the controls, because BuildControls asks it for each
      // editor's binding.
      _initEditors = System.Threading.Tasks.Task.Factory.StartNew(() => { BuildBindingMap(); BuildControls ();});
      }

    void BuildBindingMap()
      {
      _bindingsMap = new BindingMap();
      XmlNamespaceManager nsmgr = new XmlNamespaceManager (_formDef.DefinitionXml.NameTable);
      // Maps the prefix "b" to the forms namespace so the XPath queries can match namespaced
      // elements.
      nsmgr.AddNamespace ("b", "BentleyForms.02.00");

      bool isNS = true;
      XmlNodeList children = _formDef.DefinitionXml.SelectNodes ("/b:Form/b:DataBindings/b:DataBinding", nsmgr);
      if (null == children)
        return;
      // With no namespaced DataBinding elements, retries with unqualified DataBinding under
      // namespaced parents; isNS then makes the child lookups unqualified too.
      if (children.Count == 0)
        {
        children = _formDef.DefinitionXml.SelectNodes ("/b:Form/b:DataBindings/DataBinding", nsmgr);
        isNS = false;
        }
      if (null == children) return;
      foreach (XmlElement el in children)
        {
        if (null == el) 
          continue;
        string bind  = el.SelectSingleNode (isNS  ? "b:Binding"   : "Binding",   nsmgr).InnerText;
        string elmId = el.SelectSingleNode (isNS  ? "b:ElementId" : "ElementId", nsmgr).InnerText;
        // Stores the segment between the first and second colon, so "x:Issue.Subject" stores
        // "Issue.Subject"; a binding without a colon throws IndexOutOfRangeException and a
        // repeated element id throws ArgumentException.
        _bindingsMap.ElementToProperty.Add (elmId, bind.Split (':')[1]);
        }
      } // end buildBindingMap
    
    void BuildControls()
      {
      PropertyEditors = new List<LabeledControlVM>();
      XmlNamespaceManager nsmgr = new XmlNamespaceManager (_formDef.DefinitionXml.NameTable);
      nsmgr.AddNamespace ("b", "BentleyForms.02.00");
      bool isNS = true;
      XmlNodeList children = _formDef.DefinitionXml.SelectNodes ("/b:Form/b:Controls/b:Panel/b:Children/b:LabeledControl", nsmgr);
      if (null == children)
        return;
      if (children.Count == 0)
        {
        // Same namespace fallback as in BuildBindingMap, applied to LabeledControl elements.
        children = _formDef.DefinitionXml.SelectNodes ("/b:Form/b:Controls/b:Panel/b:Children/LabeledControl", nsmgr);
        isNS = false;
        }
      if (null == children) return;
      foreach (XmlElement el in children)
        {
        if (null == el)
          continue;

        // Each of these child nodes must exist, because SelectSingleNode returns null for a
        // missing one and reading InnerText on it throws.
        string elementId  = el.SelectSingleNode (isNS ? "b:ElementId"           : "ElementId",           nsmgr).InnerText;
        string label      = el.SelectSingleNode (isNS ? "b:Label/b:DisplayLabel":"Label/DisplayLabel",   nsmgr).InnerText;
        string controlType= el.SelectSingleNode (isNS ? "b:Control/b:Type"      :"Control/Type",         nsmgr).InnerText;

        var prop = new LabeledControlVM (elementId)
                     {
                     DisplayLabel     = label, 
                     Type             = controlType,
                     ValueBinding     = _bindingsMap.CreateElementBinding (elementId)
                     };

        var  li = el.SelectSingleNode (isNS ? "b:Control/b:ListItems":"Control/ListItems", nsmgr);
        // Kept as raw text and only parsed when the editor's ListItems is read.
        if (null != li)
          prop.ListItemsRaw = li.InnerText;

        PropertyEditors.Add (prop);
        }

      // Raised from the background task once every editor has been added.
      OnPropertyChanged (PropertySupport.ExtractPropertyName (() => PropertyEditors)); // this will make the editors available to the UI
      OnPropertyChanged (PropertySupport.ExtractPropertyName (() => PropertyWithValues)); 
      }

    private void CreateCommands()
      {
      // Commands are recreated for each new issue view model, each bound to that model and a
      // command id.
      SaveCmd           = new ObservableCommand (SaveCmdCanExecute,           SaveCmdExecute,         IssueViewModel, CommandIds.Save);
      RevertCmd         = new ObservableCommand (RevertCmdCanExecute,         RevertCmdExecute,       IssueViewModel, CommandIds.Reload);
      AddCommentCmd     = new ObservableCommand (AddCommentCmdCanExecute,     AddCommentCmdExecute,   IssueViewModel, CommandIds.AddComment);
      AddAttachmentCmd  = new ObservableCommand (AddAttachmentCmdCanExecute,  AddAttachmentCmdExecute, IssueViewModel, CommandIds.AddAttachment);
      CaptureAttachmentCmd = new ObservableCommand (CaptureAttachmentCmdCanExecute,  CaptureAttachmentCmdExecute, IssueViewModel, CommandIds.CaptureAttachment);
      ReloadAttachmentsCmd = new ObservableCommand (ReloadAttachmentsCmdCanExecute,  ReloadAttachmentsCmdExecute, IssueViewModel, CommandIds.ReloadAttachments);
      }

    #region Properties

    /// <summary>
    /// Collection of the editors obtained from the form definitions.
    /// </summary>
    public List<LabeledControlVM> PropertyEditors {get; set; }
    /// <summary>
    /// Editors whose value is a non-empty string, refilled each time IssueViewModel is set.
    /// </summary>
    public ObservableCollection<LabeledControlVM> PropertyWithValues
      { 
      get { return _propertyWithValues; }
      }

    /// <summary>
    /// View model of the issue being rendered.
    /// </summary>
    public IssueViewModel IssueViewModel
      {
      get { return _issueViewModel; } 
      set 
        {
        // Assigning the same instance again does nothing, so handlers are not subscribed twice.
        if (_issueViewModel == value)
          return;
        // Detaches from the old model first so its CanSave changes stop refreshing these commands.
        if (null != _issueViewModel) _issueViewModel.PropertyChanged -= _modelPropertyChanged;
        _issueViewModel = value;
        if (null != _issueViewModel) _issueViewModel.PropertyChanged += _modelPropertyChanged;

        // Delay the attempt to update the issue unitl the editors are initialized.
        _initEditors.ContinueWith (t => 
          { 
          // Assigning DataConext makes each editor reload its value from the issue.
          PropertyEditors.ForEach (pe => pe.DataConext = value);
          // The observable collection is changed on the dispatcher thread rather than on the
          // task's thread.
          IssueViewModel.IssuesListViewModel.CurrentApp.Dispatcher.Invoke (() =>
            {
            _propertyWithValues.Clear();
            // Iterates a snapshot; values that are not strings fail the "as string" test and are
            // left out.
            foreach (var peV in PropertyEditors.ToList().Where (pe => null != pe && !string.IsNullOrEmpty (pe.Value as string)))
              _propertyWithValues.Add (peV);
            });
          });

        // Runs synchronously, so commands exist before the editors have received the issue.
        CreateCommands();

        } // end set _issueViewModel
      }
    
    // Overall command buttons: save, revert etc.
    public ImageProvider          ImageProvider { get; set; }
    public ObservableCommand      SaveCmd { get; set; }
    public ObservableCommand      RevertCmd { get; set; }
    public ObservableCommand      AddCommentCmd { get; set; }
    public ObservableCommand      AddAttachmentCmd { get; set; }
    public ObservableCommand      CaptureAttachmentCmd { get; set; }
    public ObservableCommand      ReloadAttachmentsCmd { get; set; }
    
    
    string _commentToAdd;
    public string CommentToAdd
      {
      get { return _commentToAdd;} 
      // AddCommentCmd must already exist, so this setter needs IssueViewModel to have been set
      // first; the command is re-queried because it depends on the text being non-empty.
      set { _commentToAdd = value; OnPropertyChanged (PropertySupport.ExtractPropertyName (()=> CommentToAdd)); AddCommentCmd.RaiseCanExecuteChanged();}
      }

    public void SaveCmdExecute (object parameter)
     {
      // Writes each editor's value into the issue instance when it is not the same object as the
      // stored one.
      PropertyEditors.ForEach (_updateSourceHandler);
      if (!IssueViewModel.SaveChanges())
        MsgProvider.MsgBox (LocalizedStrings.IssueFormVm_SaveCmdExecute_Failed_to_save_the_changes, LocalizedStrings.IssueFormVm_SaveCmdExecute_Save_Object, MessageBoxButton.OK, MessageBoxImage.Error);
      // Saving can change IsNew, so every command and each IsNew-derived property is re-queried.
      SaveCmd.RaiseCanExecuteChanged();
      RevertCmd.RaiseCanExecuteChanged();
      AddCommentCmd.RaiseCanExecuteChanged();
      AddAttachmentCmd.RaiseCanExecuteChanged();
      CaptureAttachmentCmd.RaiseCanExecuteChanged();
      ReloadAttachmentsCmd.RaiseCanExecuteChanged();
      OnPropertyChanged (PropertySupport.ExtractPropertyName (()=>CanEditComments));
      OnPropertyChanged (PropertySupport.ExtractPropertyName (()=>CanEditAttachments));
      OnPropertyChanged (PropertySupport.ExtractPropertyName (() => NotSaved));
      }

    /// <summary>
    /// Comments are not allowed until after an issue has been created.
    /// </summary>
    public bool CanEditComments
      {
      get { return !IssueViewModel.IsNew; }
      }

    /// <summary>
    /// Attachments are not allowed until after an issue has been created.
    /// </summary>
    public bool CanEditAttachments
      {
      get { return !IssueViewModel.IsNew; }
      }
    /// <summary>
    /// Used to indicate that the issue needs to be saved before certain actions are possible.
    /// </summary>
    public bool NotSaved
      {
      get { return IssueViewModel.IsNew; }
      }

    public bool ReloadAttachmentsCmdCanExecute (object parameter)
      {
      return (null != IssueViewModel) && !IssueViewModel.IsNew;
      }

    public void ReloadAttachmentsCmdExecute (object parameter)
      {
      IssueViewModel.ScheduleReloadAttachments();
      }

    public bool SaveCmdCanExecute (object parameter)
      {
      return (null != IssueViewModel) && IssueViewModel.CanSave;
      }
    public void RevertCmdExecute (object parameter)
      {
      // Each editor reloads its value from the issue, which also clears HaveEditingChanges.
      PropertyEditors.ForEach (_revertHandler);
      }

    public bool RevertCmdCanExecute (object parameter)
      {
      // Revert needs pending edits and an issue that already exists.
      return (null != IssueViewModel) && IssueViewModel.HaveEditingChanges && !IssueViewModel.IsNew;
      }
    
    public void AddCommentCmdExecute (object parameter)
      {
      // The guard is repeated so a direct call with empty text or a new issue does nothing.
      if (AddCommentCmdCanExecute (parameter))
        {
        IssueViewModel.AddComment (CommentToAdd); 
        // Clearing the text also disables the command through the setter.
        CommentToAdd = "";    
        }
      }

    public bool AddCommentCmdCanExecute (object parameter)
      {
      return   !string.IsNullOrEmpty (CommentToAdd) && (null != IssueViewModel) && !IssueViewModel.IsNew;
      }

    public bool AttachmentsSelected
      {
      get;
      set;
      }

    public bool PropertiesSelected
      {
      get;
      set;
      }

    public bool CommentsSelected
      {
      get;
      set;
      }

    public void AddAttachmentCmdExecute (object parameter)
      {
      List<string> filter = new List<string>() { "*.png", "*.jpg", "*.jpeg", "*.gif", "*.tif", "*.bmp"};
      // The provider builds the dialog filter itself, so it gets only the type name of the resource's filter text.
      var fileNames = IssueViewModel.IssuesListViewModel.SelectFileProvider.SelectFile (LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_Select_image_to_attach,
                                                                                        LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_Images__.Split ('(')[0].Trim(),
                                                                                        filter);
      if (!fileNames.Any())
        return;
      foreach (var fileName in fileNames)
        {
        // Each chosen file opens in the image editor; a null result skips that file.
        var img = ImageEditor.EditImage (new BitmapImage (new Uri (fileName)));
        if (null==img)
          continue;
        // Names derive from the chosen file name, e.g. "photo.png" becomes "photo_1.png" when no
        // earlier one exists.
        var newFileName = GetAvailableFileName (Path.GetFileName (fileName));
        if (!string.IsNullOrEmpty (newFileName))
          IssueViewModel.AddAttachment (newFileName, img);
        else
          MsgProvider.MsgBox (LocalizedStrings.IssueFormVm_AddAttachmentCmdExecute_Failed_to_create_the_attachment_, LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
        }
      }

    public bool AddAttachmentCmdCanExecute (object parameter)
      {
      return (null != IssueViewModel) && !IssueViewModel.IsNew;
      }

    public static int? NullableTryParseInt32 (string text)
      {
      int val;
      // Returns null instead of 0 for text that is not an integer, so such suffixes are ignored.
      return (!int.TryParse (text, out val)) ? (int?) null : val;
      }

    public string GetAvailableFileName (string suggestedName)
      {
      var attachName = Path.GetFileNameWithoutExtension (suggestedName);
      var attachExt  = Path.GetExtension (suggestedName);
      if (null == attachName || null == attachExt)
        return null;
      try
        {
        // Matches attachments whose names start with the base name and end with the extension, so
        // "photograph_7.png" also counts for "photo.png".
        var prevNames = IssueViewModel.Attachments.Where (at => at.FileName.StartsWith (attachName) && at.FileName.EndsWith (attachExt)).
                                                   Select (at => Path.GetFileNameWithoutExtension (at.FileName));
        // With "photo.png", "photo_1.png" and "photo_3.png" present, the suffixes "photo", "1" and
        // "3" give 1 and 3, so the new name is "photo_4.png"; with no numbered ones it is
        // "photo_1.png".
        var indexes =
                      prevNames.
                                  Select (name=>name.Split ('_').Last()).
                                  Select (strIdx => NullableTryParseInt32 (strIdx)).
                                  Where (idx => idx.HasValue).ToList();
        int? newIdx = indexes.Any() ? indexes.Max() + 1 : 1;
        return attachName + '_' + newIdx + attachExt;
        }
      catch (Exception e)
        {
        // Errors are logged and the method falls through to null, which callers report in a
        // message box.
        MsgProvider.LogMessage ("Failed to generate attachment name", LogSeverity.Error, false, e);
        }
      return null;
      }

    public void CaptureAttachmentCmdExecute (object parameter)
      {
      var img = ImageEditor.EditImage (ImageProvider.GetImage());
      if (null == img)
        return;
      // The attachment name comes from the image provider's name for the captured image.
      var newFileName = GetAvailableFileName (ImageProvider.ImageName);
      if (!string.IsNullOrEmpty (newFileName))
        IssueViewModel.AddAttachment (newFileName, img);
      else
        MsgProvider.MsgBox (LocalizedStrings.IssueFormVm_CaptureAttachmentCmdExecute_Failed_to_create_the_attachment_, LocalizedStrings.Error, MessageBoxButton.OK, MessageBoxImage.Error);
      }

    public bool CaptureAttachmentCmdCanExecute (object parameter)
      {
      // Capture needs a provider able to supply an image and an issue that already exists.
      return (null != ImageProvider) && ImageProvider.CanProvideImage && (null != IssueViewModel) && !IssueViewModel.IsNew;
      }

    #endregion
    }
  }
