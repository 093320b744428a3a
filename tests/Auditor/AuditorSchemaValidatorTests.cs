/*
 * Checks the auditor's schema validator against the schema shipped in the service folder. A
 * well-formed AuditMessage with mixed content passes. Truncated XML and a different root element
 * both return false rather than throwing. Only an empty string raises an exception, and its
 * message is fixed.
 */
using System;
using System.IO;
using BeldeLor.Visualization.fentaTecWorkstation.WindowsService.fentaTecAuditService;
using Xunit;

namespace BeldeLor.Tests.Auditor
{
    /// <summary>
    /// 003's AuditorSchemaValidatior with the service's shipped AuditMessage.xsd.
    /// </summary>
    public class AuditorSchemaValidatorTests
    {
        [Fact]
        public void TheSchemaValidatorRefusesBadXmlAndOtherDocumentsAndThrowsOnAnEmptyOne()
        {
            AuditorSchemaValidatior validator = new AuditorSchemaValidatior(Path.Combine(AuditorService.Folder, "AuditMessage.xsd"));
            Assert.True(validator.Validate("<AuditMessage User=\"jdoe\">Study <b>1.2.3</b> opened</AuditMessage>"));
            Assert.False(validator.Validate("<AuditMessage User=\"jdoe\">unclosed"));
            Assert.False(validator.Validate("<Foo/>"));
            Assert.Equal("Message XML is empty.", Assert.Throws<Exception>(() => validator.Validate("")).Message);
        }
    }
}
