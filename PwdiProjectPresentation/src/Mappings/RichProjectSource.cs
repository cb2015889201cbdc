/*
 * Presents a project folder as an attribute source. Its attributes start with the DMS folder
 * properties, excluding ProjectTypeId and sorted by name, followed by the displayed properties of
 * the CONNECT project linked to the folder. The combined list is built on the first read of
 * Attributes and cached for the life of the instance. Any exception while reading CONNECT
 * properties is caught and reported as an error message, so the DMS attributes already collected
 * are still returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bentley.Connect.Client.API.V1.Interface;
using DmsApi;
using DmsInterfaces;
using PwdiProject;

namespace PwdiProjectPresentation.Mappings
{
    public class RichProjectSource : IAttributeSource
    {
        private readonly ProjectFolder _projectFolder;

        private List<IAttribute> _attrDefs;

        public RichProjectSource(ProjectFolder pf)
        {
            _projectFolder = pf;
        }

        public IEnumerable<IAttribute> Attributes
        {
            get
            {
                if (_attrDefs == null)
                {
                    _attrDefs = new List<IAttribute>();
                    // The DMS folder behind the project folder supplies the id used for both the
                    // DMS property lookup and the CONNECT project lookup.
                    Folder pwFolder = _projectFolder.GetFolder();
                    //Getting DMS attributes
                    foreach (ProjectFolderProperty prop in PwdiProjectPresentationDms.Dms.Provider.Folder.GetProperties(pwFolder.OdmaId).Where(p => p.Name != "ProjectTypeId").OrderBy(p=>p.Name))
                    {
                        _attrDefs.Add(new ProjectAttribute(prop));
                    }

                    //Getting CONNECT attributes. Only DISPLAYED properties should be exposed via UMP API.
                    try
                    {
                        AddConnectProjectAttributes(pwFolder);
                    }
                    catch
                    {
                        // Attributes added before the failure stay in the list. Because the list
                        // is not rebuilt, a later read does not retry CONNECT.
                        Messages.Ump.Provider.WriteError(LocalizedStrings.RichProjectSource_Attributes_Failed_to_access_CONNECTED_project_attributes, true);
                    }
                   
                }
                return _attrDefs;
            }
        }

        private void AddConnectProjectAttributes(Folder pwFolder)
        {
            Guid contextId = PwdiProjectPresentationDms.Dms.Provider.Folder.GetConnectedProject(pwFolder.OdmaId);
            // An empty GUID means the folder has no linked CONNECT project, so no CONNECT
            // attributes are added.
            if (contextId != Guid.Empty && !string.IsNullOrEmpty(contextId.ToString()))
            {
                var properties = ConnectClient.ConnectClient.Instance.GetProjectProperties(contextId.ToString());
                if (properties != null)
                {
                    // Only properties flagged Display are added, in the order the client returns
                    // them, with no sorting.
                    foreach (IProjectProperty prop in properties.Where(p => p.Display))
                    {
                        _attrDefs.Add(new ConnectProjectAttribute(prop));
                    }
                }
            }
        }

        public object AttrSource
        {
            get { return _projectFolder; }
        }

        public string Name
        {
            get { return _projectFolder.Name; }
        }

        public string Type
        {
            get { return SourceType.Project.ToString(); }

        }
    }

}
