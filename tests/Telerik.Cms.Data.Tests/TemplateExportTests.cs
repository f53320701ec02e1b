/*
 * Tests page templates and site export and import in the data provider. The helpers create pages
 * and templates and publish a Label into the "main" container, with nested properties if text is
 * given. Tree writes the published tree as one string with each page's name, title, template and
 * controls with their properties, recursively; comparing two of these strings shows that an import
 * reproduced a tree. The tests cover template creation, lookup by name in any case, duplication,
 * deletion events, the tables an export writes, importing a whole site or a subtree under another
 * page, skipping pages already present, and the rules for template names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Web.UI.WebControls;
using Nolics.ORMapper.Base;
using Telerik.Cms;
using Telerik.Cms.Data;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class TemplateExportTests
    {
        // Adds a Label to the page's "main" container in staging, optionally with the properties
        // Text and Font/Bold, and publishes it.
        static void AddLabel(DefaultProvider provider, Guid pageId, string text)
        {
            // Checks out the page's staged version so that AddControl works on it.
            StagedPage staged = (StagedPage)((StagedPage)provider.GetPage(pageId, true).Staged).CheckOut();
            staged.AddControl("main", typeof(Label), "lbl");
            if (text != null)
            {
                CmsWebControl control = (CmsWebControl)staged.Controls[0];
                // All three property rows are created in one Transaction on the control's provider
                // and are committed together before check-in.
                Transaction tran = new Transaction();
                CmsControlProperty prop = control.CreateNewProperty();
                prop.Name = "Text";
                prop.Value = text;
                tran.Create(prop, ((IOdbView)control).Provider);
                CmsControlProperty font = control.CreateNewProperty();
                font.Name = "Font";
                tran.Create(font, ((IOdbView)control).Provider);
                // Bold is created from the Font property, so it is a child of Font and not of the
                // control.
                CmsControlProperty bold = font.CreateNewProperty();
                bold.Name = "Bold";
                bold.Value = "True";
                tran.Create(bold, ((IOdbView)control).Provider);
                tran.Commit();
            }
            // Checks in through a fresh edit read, which publishes the Label.
            provider.GetPage(pageId, true).Staged.CheckIn();
        }

        static CmsPage NewPage(DefaultProvider provider, string name, Guid parentId, int ordinal, IPageTemplate template)
        {
            CmsPage page = (CmsPage)provider.CreatePage(name, parentId);
            page.Ordinal = ordinal;
            // The title is the upper-cased name, so the tree string shows both, for example
            // one|ONE.
            page.Title = name.ToUpper();
            if (template != null)
                page.Template = (IPageTemplate)provider.GetPage(template.ID, false);
            provider.SavePage(page);
            return page;
        }

        // The published tree under a parent: names, titles, templates, controls and properties.
        static string Tree(DefaultProvider provider, Guid parentId)
        {
            StringBuilder sb = new StringBuilder();
            foreach (CmsPage page in provider.GetPages(parentId))
            {
                // Each page writes name|title|template name, with the template name empty when the
                // page has none.
                sb.Append(page.Name).Append('|').Append(page.Title).Append('|').Append(page.Template == null ? null : page.Template.Name);
                sb.Append(ControlsOf(page.CurrentLanguageVersion));
                // Children follow in braces, and each page ends with ";": a leaf gives, for
                // example, one-a|ONE-A|t{};.
                sb.Append('{').Append(Tree(provider, page.ID)).Append("};");
            }
            return sb.ToString();
        }

        static string ControlsOf(PageContentBase content)
        {
            StringBuilder sb = new StringBuilder();
            foreach (CmsWebControlLink link in content.CmsControls)
            {
                // Keeps only the type name before the first comma, dropping the assembly part of a
                // qualified name.
                sb.Append(' ').Append(link.ContainerID).Append(':').Append(link.Control.TypeName.Split(',')[0]);
                Properties(sb, link.Control.Properties);
            }
            return sb.ToString();
        }

        static void Properties(StringBuilder sb, IList<CmsControlProperty> properties)
        {
            foreach (CmsControlProperty prop in properties)
            {
                sb.Append(" [").Append(prop.Name).Append('=').Append(prop.Value);
                // Nested properties are written inside their parent's brackets, for example [Font=
                // [Bold=True]].
                Properties(sb, prop.Properties);
                sb.Append(']');
            }
        }

        [Fact]
        public void TemplatesAreCreatedDuplicatedAndDeleted()
        {
            DefaultProvider provider = Host.Start();
            IPageTemplate x = provider.CreateTemplate("x");
            provider.SavePage(x);
            AddLabel(provider, x.ID, null);

            Host.NewRequest();
            Assert.Equal(127, ((CmsTemplateContent)Assert.Single(provider.GetTemplates())).LangID);
            // Lookup by name ignores case.
            IPageTemplate found = provider.GetTemplate("X");
            Assert.Equal(x.ID, found.ID);

            IPageTemplate copy = provider.DuplicateTemplate((IPageTemplate)provider.GetPage(x.ID, false));
            provider.SavePage(copy);
            Host.NewRequest();
            // The duplicate is named "Copy of x" and is found by that name in any case.
            IPageTemplate copyRead = provider.GetTemplate("copy of x");
            Assert.Equal("Copy of x", copyRead.Name);
            // The copy has the Label with only its ID, because AddLabel was given no text for x.
            Assert.Equal(" main:System.Web.UI.WebControls.Label [ID=lbl]", ControlsOf((PageContentBase)copyRead));
            Assert.Equal(ControlsOf((PageContentBase)provider.GetTemplate("x")), ControlsOf((PageContentBase)copyRead));

            CmsPage page = NewPage(provider, "p", Guid.Empty, 0, x);
            Host.NewRequest();
            Assert.Equal(x.ID, ((CmsPage)provider.GetPage(page.ID, false)).Template.ID);
            PageTemplate template = (PageTemplate)provider.GetPage(x.ID, false);
            // The template lists the page that uses it.
            Assert.Equal(new[] { page.ID }, ToIds(template.Pages));

            List<string> events = new List<string>();
            EventHandler<ExecutingEventArgs> executing = (s, e) => events.Add("ing " + e.CommandName);
            EventHandler<ExecutedEventArgs> executed = (s, e) => events.Add("ed " + e.CommandName);
            provider.Executing += executing;
            provider.Executed += executed;
            provider.DeletePage(provider.GetPage(copy.ID, false));
            // Deleting a template page runs as the command DeleteTemplate, with Executing before
            // Executed.
            Assert.Equal(new[] { "ing DeleteTemplate", "ed DeleteTemplate" }, events);
            Host.NewRequest();
            Assert.Null(provider.GetTemplate("copy of x"));
            Assert.Single(provider.GetTemplates());
        }

        [Fact]
        public void ExportedSiteImportsIntoAnotherStore()
        {
            DefaultProvider a = Host.Start();
            IPageTemplate t = a.CreateTemplate("t");
            a.SavePage(t);
            AddLabel(a, t.ID, "on template");
            CmsPage one = NewPage(a, "one", Guid.Empty, 0, t);
            AddLabel(a, one.ID, "hello");
            NewPage(a, "one-a", one.ID, 0, t);
            NewPage(a, "one-b", one.ID, 1, null);
            CmsPage two = NewPage(a, "two", Guid.Empty, 1, null);
            a.SetHomePage(two);

            DataSet ds = a.Export();
            Assert.Equal(new[] { "Pages", "PageContents", "Controls", "ControlProperties", "PagePermissions", "GlobalPermissions", "Templates", "Variables" },
                TableNames(ds));
            DefaultProvider b = Host.Start();
            b.Import(ds);
            Host.NewRequest();
            string tree = Tree(a, Guid.Empty);
            // one carries its own Label with Text and nested Font, one-a uses template t, and
            // one-b and two have none; the template's own controls do not appear in page entries.
            Assert.Equal("one|ONE|t main:System.Web.UI.WebControls.Label [ID=lbl] [Text=hello] [Font= [Bold=True]]"
                + "{one-a|ONE-A|t{};one-b|ONE-B|{};};two|TWO|{};", tree);
            Assert.Equal(tree, Tree(b, Guid.Empty));
            // The home page variable is carried over by the import.
            Assert.Equal(two.ID.ToString(), b.GetVariable("HomePageID"));
            Assert.Equal(" main:System.Web.UI.WebControls.Label [ID=lbl] [Text=on template] [Font= [Bold=True]]",
                ControlsOf((PageContentBase)b.GetTemplate("t")));

            // Importing the same export again changes nothing and adds no second template t.
            b.Import(a.Export());
            Host.NewRequest();
            Assert.Equal(tree, Tree(b, Guid.Empty));
            Assert.Single(b.GetTemplates());

            DefaultProvider c = Host.Start();
            CmsPage target = NewPage(c, "target", Guid.Empty, 0, null);
            // Exporting from one and importing under target puts one's children under target; one
            // itself does not appear.
            c.Import(a.Export(one.ID), target.ID);
            Host.NewRequest();
            Assert.Equal("target|TARGET|{one-a|ONE-A|t{};one-b|ONE-B|{};};", Tree(c, Guid.Empty));
        }

        [Fact]
        public void ImportSkipsKnownPagesWithTheirSubtreeAndAppendsNewOnes()
        {
            DefaultProvider a = Host.Start();
            CmsPage one = NewPage(a, "one", Guid.Empty, 0, null);
            DefaultProvider b = Host.Start();
            NewPage(b, "first", Guid.Empty, 0, null);
            b.Import(a.Export());
            NewPage(a, "one-a", one.ID, 0, null);
            NewPage(a, "two", Guid.Empty, 1, null);
            b.Import(a.Export());
            Host.NewRequest();
            // b already had first. one, known from the first import, is skipped with its subtree,
            // so one-a added under it later is not imported, while the new page two is appended.
            Assert.Equal("first|FIRST|{};one|ONE|{};two|TWO|{};", Tree(b, Guid.Empty));
        }

        static List<string> TableNames(DataSet ds)
        {
            List<string> names = new List<string>();
            foreach (DataTable table in ds.Tables)
                names.Add(table.TableName);
            return names;
        }

        [Fact]
        public void TemplateNamesMustBeUniqueAndNotEmpty()
        {
            DefaultProvider provider = Host.Start();
            provider.SavePage(provider.CreateTemplate("Home"));
            // Names clash whatever their case.
            ArgumentException same = Assert.Throws<ArgumentException>(() => provider.SavePage(provider.CreateTemplate("HOME")));
            Assert.Equal("A template with the same name already exists.", same.Message);
            ArgumentException empty = Assert.Throws<ArgumentException>(() => provider.SavePage(provider.CreateTemplate("")));
            Assert.Equal("Template Name must be specified.", empty.Message);

            // saving a template again, or duplicating it, does not clash with itself
            Host.NewRequest();
            IPageTemplate home = (IPageTemplate)provider.GetPage(provider.GetTemplate("home").ID, true);
            provider.SavePage(home);
            provider.SavePage(provider.DuplicateTemplate(home));
            // The first duplicate takes "Copy of home"; a second duplicate would take the same
            // name and is refused.
            Assert.Throws<ArgumentException>(() => provider.SavePage(provider.DuplicateTemplate(home)));
            Host.NewRequest();
            Assert.Equal(2, provider.GetTemplates().Count);
        }

        static List<Guid> ToIds(IList items)
        {
            List<Guid> ids = new List<Guid>();
            foreach (object item in items)
                ids.Add(item is PageContentBase ? ((PageContentBase)item).ID : ((IPageBase)item).ID);
            return ids;
        }
    }
}
