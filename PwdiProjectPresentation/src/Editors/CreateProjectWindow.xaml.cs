namespace PwdiProjectPresentation.Editors
{
    using System;
    using System.Windows;
    using System.Windows.Interop;
    using PwdiProjectPresentation.Messages;

    /// <summary>
    /// Dialog of the new project: name, description, location, template, standards folder and
    /// working document, over a CreateProjectVm.
    /// </summary>
    public partial class CreateProjectWindow
    {
        public CreateProjectWindow(IntPtr ownerHandle)
        {
            new WindowInteropHelper(this) { Owner = ownerHandle };
            InitializeComponent();
        }

        public CreateProjectVm CreateProjectVm
        {
            get { return DataContext as CreateProjectVm; }
            set { DataContext = value; }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // A project file of that name in the chosen document-system folder keeps the dialog
            // open; a share project that already holds one is refused when it is picked.
            var vm = CreateProjectVm;
            if (vm.ProjectFolder != null && vm.ProjectFolder.FindDocument(vm.ProjectFilename) != null)
            {
                Ump.Provider.MsgBox(LocalizedStrings.CreateProjectWindow_Ok_Click_Project_with_such_name_is_already_exist_in_folder,
                    LocalizedStrings.CreateProjectWindow_Ok_Click_Project_creation_error, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DialogResult = true;
        }
    }
}
