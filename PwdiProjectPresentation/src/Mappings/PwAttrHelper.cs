/*
 * Extension methods that collect attribute sources. For a project, they build one
 * RichProjectSource per folder that is mapped to a DMS repository, has a connection that is or can
 * be logged in, and is reported by the provider as a project. For a connection, they build one
 * EnvironmentSource per environment, ordered by name. Both methods return a new list, which is
 * empty when nothing qualifies, and both run inside a scope logger.
 */
using System.Collections.Generic;
using System.Linq;
using DmsApi.Interfaces;
using PwdiProject;

namespace PwdiProjectPresentation.Mappings
{
    public static class PwAttrHelper
    {
        public static List<IAttributeSource> GetProjectAttributeSources(this Project project, bool useCachedValues = false)
        {
            using (new ScopesLogger())
            {
                List<IAttributeSource> result = new List<IAttributeSource>();

                // Folders without a mapped repository folder are filtered out before the mapped
                // folder's repository is read.
                var pwFolders = project.GetAllFolders().Where(f => f.MappedRepositoryFolder != null && f.MappedRepositoryFolder.Repository.RepositoryType == RepositoryType.DMS);
                List<ProjectFolder> connectedFolders = new List<ProjectFolder>();
                foreach (var pwFolder in pwFolders)
                {
					// connection check. 
                    IConnection con = PwdiProjectPresentationDms.Dms.Provider.GetConnectionByFolder(pwFolder.MappedRepositoryFolder.RepositoryId);
                    if (con != null)
                    {
                        // A login is attempted for a connection that is logged out. IsLoggedIn is
                        // checked again afterwards, so a login that leaves the connection logged
                        // out only drops this folder.
                        if (!con.IsLoggedIn)
                        {
                            con.Login();
                        }
                        if (con.IsLoggedIn)
                        {
                            connectedFolders.Add(pwFolder);
                        }
                    }
                }

                List<ProjectFolder> rfs = connectedFolders.Where(pwf => PwdiProjectPresentationDms.Dms.Provider.Folder.IsProject(pwf.MappedRepositoryFolder.RepositoryId)).ToList();
                // Each qualifying folder has its mapped repository folder marked as a metadata
                // source. This changes shared folder state before the sources are built.
                rfs.ForEach(p => p.MappedRepositoryFolder.MetaDataSource = true);

                result.AddRange(rfs.Select(rp => new RichProjectSource(rp)));
                return result;
            }

        }

        public static List<IAttributeSource> GetEnvironmentAttributeSources(this IConnection connenction)
        {
            using (new ScopesLogger())
            {
                var result = new List<IAttributeSource>();

                // A null connection yields an empty list instead of a failure.
                if (connenction != null)
                {
                    result.AddRange(connenction.Environments.OrderBy(e => e.Name).Select(e => new EnvironmentSource(e)));
                }
                return result;
            }
        }
    }
}
