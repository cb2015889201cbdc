/*
 * Checks the extension helpers that route ids: IsOdmaid picks document-system ids, GetDatasource
 * reads their datasource, and ToErrorDescription turns a status code into message text.
 */
using System.Net;
using PwdiProjectPresentation;
using PwdiProjectPresentation.Utils;
using Xunit;

namespace Tests
{
    public class PresentationFoundationTests
    {
        /// <summary>
        /// The datasource is the segment after DMSAPI, here "srv:main".
        /// </summary>
        private const string Document = @"::ODMA\DMSAPI\srv:main\D00000012";

        // An open goes to the document system only for odmaids; a share project id goes to the share.
        [Fact]
        public void OnlyOdmaidsRouteToTheDocumentSystem()
        {
            Assert.True(Document.IsOdmaid());
            Assert.False("3f2504e0-4f89-11d3-9a0c-0305e82c3301".IsOdmaid());
            // A null id returns false rather than throwing.
            Assert.False(((string)null).IsOdmaid());
        }

        [Fact]
        public void DatasourceIsReadFromOdmaidsOnly()
        {
            Assert.Equal("srv:main", Document.GetDatasource());
            Assert.Null("3f2504e0-4f89-11d3-9a0c-0305e82c3301".GetDatasource());
        }

        [Fact]
        public void ErrorDescriptionNamesWhatFailedOrFallsBack()
        {
            Assert.Equal("Item 'Bridge' is not found", HttpStatusCode.NotFound.ToErrorDescription("Bridge"));
            Assert.Equal("Not Found", HttpStatusCode.NotFound.ToErrorDescription());
            // OK has no error to describe, so the text is empty.
            Assert.Equal("", HttpStatusCode.OK.ToErrorDescription());
        }
    }
}
