/*
 * Checks the parsing and equality rules directly, without the pipeline: what ImportExportXmlParser
 * keeps from a form, when two JavascriptEvent values count as equal, and which ParameterXml shape
 * yields an entity.
 */
using System.Linq;
using AlvoZa.Crm.JavascriptAudit.Common;
using Xunit;

namespace AlvoZa.Crm.JavascriptAudit.Tests
{
    /// <summary>
    /// The parsing and matching rules that the audit rests on.
    /// </summary>
    public class ParserTests
    {
        [Fact]
        public void ImportExportXmlSkipsAnUnlabelledCellAndKeepsFormEventsApart()
        {
            // This cell has a control and an onchange event but no labels; the expected list has
            // no entry for it, so such a cell is skipped.
            var unlabelled = Customization.Tab("<cell><control id=\"x\" /><events>" + Customization.Event("onchange", "x()") + "</events></cell>");
            var parser = new ImportExportXmlParser(Customization.Xml(
                Customization.Event("onload", "load()", false), unlabelled,
                Customization.Tab(Customization.Cell("name", Customization.Event("onchange", "name()")))));

            Assert.True(parser.IsSuccess);
            Assert.Equal("account", parser.EntityName);
            // The form event has empty field names, which gives " /". The field event takes its
            // logical name from the control id and its name from the label description, and
            // type="main" becomes Main.
            Assert.Equal(new[] { "Form / Main onload False load()", "Field name/name label Main onchange True name()" },
                         parser.Javascripts.Select(e => e.JavascriptType + " " + e.FieldLogicalName + "/" + e.FieldName + " " +
                                                        e.FormType + " " + e.EventName + " " + e.IsActive + " " + e.JavascriptCode));
        }

        [Fact]
        public void FormEventsMatchEachOtherButNeverAFieldEvent()
        {
            var form = new JavascriptEvent { EntityName = "account", EventName = "onload", JavascriptCode = "a()" };
            var sameForm = new JavascriptEvent { EntityName = "account", EventName = "onload", JavascriptCode = "b()" };
            var field = new JavascriptEvent { EntityName = "account", EventName = "onload", FieldLogicalName = "name" };

            // JavascriptCode is not compared, so a() and b() still match.
            Assert.True(form.Equals(sameForm));
            // A field name on either side makes the events unequal, whichever one Equals is called
            // on.
            Assert.False(form.Equals(field));
            Assert.False(field.Equals(form));
        }

        [Fact]
        public void ParameterXmlOfAnotherShapeGivesNoEntity()
        {
            // The entity sits under nodes, not entities.
            var parser = new ParameterXmlParser("<importexportxml><nodes><node>account</node></nodes></importexportxml>");

            Assert.False(parser.IsSuccess);
            Assert.Null(parser.EntityName);
        }
    }
}
