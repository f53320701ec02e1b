/*
 * Exercises DefaultProvider's page tree: creating, saving, finding and listing pages, reordering
 * siblings, moving pages between parents, deleting subtrees, duplicating, the Executing and
 * Executed events, and refusing pages from another provider. Each test starts its own provider
 * with Host.Start, builds pages with Host.NewPage, and reads results back after Host.NewRequest,
 * as a later request would. Order renders sibling order as name plus ordinal. Record collects the
 * command names raised by Executed from the point it is attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Nolics.ORMapper.Base;
using Telerik.Cms;
using Telerik.Cms.Data;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class PageTests
    {
        // "A0 B1 ..." for the children of a parent, read as in a new request.
        private static string Order(DefaultProvider p, Guid parentId)
        {
            Host.NewRequest();
            return string.Join(" ", p.GetPages(parentId).Cast<CmsPage>().Select(x => x.Name + x.Ordinal));
        }

        /// <summary>
        /// Creates pages in array order with ordinal equal to the index, so "A","B","C" get 0,1,2.
        /// It returns name to ID for later lookups, and a repeated name would overwrite its earlier
        /// entry.
        /// </summary>
        private static Dictionary<string, Guid> Siblings(DefaultProvider p, Guid parentId, params string[] names)
        {
            Dictionary<string, Guid> ids = new Dictionary<string, Guid>();
            for (int i = 0; i < names.Length; i++)
            {
                ids[names[i]] = Host.NewPage(p, names[i], parentId, i).ID;
            }
            return ids;
        }

        private static List<string> Record(DefaultProvider p)
        {
            List<string> names = new List<string>();
            // The handler is never detached. Only commands after this call are recorded, which is
            // why tests call Record after their setup.
            p.Executed += (s, e) => names.Add(e.CommandName);
            return names;
        }

        [Fact]
        public void CreateAndSavePage()
        {
            DefaultProvider p = Host.Start();
            List<string> events = Record(p);
            ICmsPage page = p.CreatePage("About", Guid.Empty);
            CmsPage cms = (CmsPage)page;
            cms.Title = "About us";
            cms.MenuName = "About menu";
            cms.Navigable = false;
            cms.PageType = CmsPageType.Empty;
            p.SavePage(page);

            Host.NewRequest();
            CmsPage read = (CmsPage)p.GetPage(page.ID, false);
            Assert.Equal("About us", read.Title);
            Assert.Equal("About menu", read.MenuName);
            Assert.False(read.Navigable);
            Assert.Equal(CmsPageType.Empty, read.PageType);
            // The lookup takes the lowercase name: "about" finds About, while FindAndListPages
            // shows that "C" does not find a page named C.
            Assert.Equal(page.ID, p.GetChildPageByName(Guid.Empty, "about").ID);
            // An Empty page raises PublishNew after CreatePage. A Normal page raises only
            // CreatePage (see ExecutedReportsCreateUpdateDelete).
            Assert.Equal(new[] { "CreatePage", "PublishNew" }, events);

            // the root page is created on the first call only
            Guid root = ((PageBase)p.GetRootPage()).ID;
            Host.NewRequest();
            // The second call, in a new request, returns the same root rather than creating
            // another.
            Assert.Equal(root, ((PageBase)p.GetRootPage()).ID);
        }

        [Fact]
        public void SaveStripsExtensionAndFillsMenuName()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "Contact.ASPX", Guid.Empty, 0).ID;
            Host.NewRequest();
            CmsPage page = (CmsPage)p.GetPage(id, false);
            Assert.Equal("Contact", page.Name);
            Assert.Equal("Contact", page.MenuName);
            // The saved name loses ".ASPX", MenuName is filled from the name, and StaticUrl adds
            // the extension back in lowercase.
            Assert.Equal("~/Contact.aspx", page.StaticUrl);
            Assert.Equal(id, p.GetChildPageByName(Guid.Empty, "contact").ID);
        }

        [Fact]
        public void FindAndListPages()
        {
            DefaultProvider p = Host.Start();
            // stored out of order: lists come back by Ordinal
            Guid b = Host.NewPage(p, "B", Guid.Empty, 1).ID;
            Guid a = Host.NewPage(p, "A", Guid.Empty, 0).ID;
            Host.NewPage(p, "D", a, 1);
            // C is saved after D, but with Ordinal set to 0 it is listed first.
            ICmsPage c = p.CreatePage("C", a);
            ((CmsPage)c).Title = "Cee";
            ((CmsPage)c).Ordinal = 0;
            p.SavePage(c);

            Assert.Equal("A0 B1", Order(p, Guid.Empty));
            Assert.Equal("C0 D1", Order(p, a));
            Assert.Equal(c.ID, p.GetChildPageByName(a, "c").ID);
            Assert.Null(p.GetChildPageByName(a, "C"));
            // C is found only under its own parent A, not under the root.
            Assert.Null(p.GetChildPageByName(Guid.Empty, "c"));
            Assert.Equal("Cee", ((CmsPageContent)p.GetCmsPage(c.ID)).Title);
            // The static URL is built from the parent's name and the page's own name:
            // "~/A/C.aspx".
            Assert.Equal("~/A/C.aspx", ((CmsPage)p.GetPage(c.ID, false)).StaticUrl);

            int total;
            // The Name condition also takes the lowercase form, "c", and matches only page C.
            IList found = p.GetAllPages(0, 10, null,
                new List<CmsQueryCondition> { new CmsQueryCondition("Name", QueryCondition.Equal, "c") }, out total);
            Assert.Equal(1, total);
            Assert.Equal(c.ID, ((CmsPageContent)found[0]).ID);

            // The first argument is a start index: with four pages, starting at 1 and taking 2
            // gives two items, and starting at 3 gives only the last one.
            IList page2 = p.GetAllPages(1, 2, null, null, out total);
            Assert.Equal(4, total);
            Assert.Equal(2, page2.Count);
            IList page3 = p.GetAllPages(3, 2, null, null, out total);
            Assert.Single(page3);
        }

        [Fact]
        public void SetPageOrdinalReorders()
        {
            DefaultProvider p = Host.Start();
            Dictionary<string, Guid> ids = Siblings(p, Guid.Empty, "A", "B", "C", "D", "E");
            List<string> events = Record(p);

            // Starting from A0 B1 C2 D3 E4, moving B to 4 shifts C, D and E down one. Moving E to
            // 1 then shifts C and D up one.
            p.SetPageOrdinal(ids["B"], 4);
            Assert.Equal("A0 C1 D2 E3 B4", Order(p, Guid.Empty));
            p.SetPageOrdinal(ids["E"], 1);
            Assert.Equal("A0 E1 C2 D3 B4", Order(p, Guid.Empty));
            // Each effective move raises one PageOrdinalChanged.
            Assert.Equal(new[] { "PageOrdinalChanged", "PageOrdinalChanged" }, events);
        }

        [Fact]
        public void SetPageOrdinalClampsOutOfRange()
        {
            DefaultProvider p = Host.Start();
            Dictionary<string, Guid> ids = Siblings(p, Guid.Empty, "A", "B", "C");
            // 99 clamps to the last index, 2. The later -1 clamps to 0.
            p.SetPageOrdinal(ids["A"], 99);
            Assert.Equal("B0 C1 A2", Order(p, Guid.Empty));
            p.SetPageOrdinal(ids["B"], -1);
            Assert.Equal("C0 A1 B2", Order(p, Guid.Empty));
            // already last: clamped to its own place, nothing changes
            List<string> events = Record(p);
            p.SetPageOrdinal(ids["B"], 7);
            Assert.Equal("C0 A1 B2", Order(p, Guid.Empty));
            Assert.Empty(events);
        }

        [Fact]
        public void SetParentMovesAndCloses()
        {
            DefaultProvider p = Host.Start();
            Dictionary<string, Guid> ids = Siblings(p, Guid.Empty, "A", "B", "C", "D");
            Guid x = Host.NewPage(p, "X", ids["A"], 0).ID;
            List<string> events = Record(p);

            // C goes under A at 0, which pushes X to 1, and the root closes the gap C left. The
            // ordinal event is raised before ParentChanged.
            p.SetParent(ids["C"], ids["A"], 0);
            Assert.Equal("C0 X1", Order(p, ids["A"]));
            Assert.Equal("A0 B1 D2", Order(p, Guid.Empty));
            Assert.Equal(new[] { "PageOrdinalChanged", "ParentChanged" }, events);

            // back to the root (a null parent), at the end
            p.SetParent(x, Guid.Empty, 99);
            // The requested 99 clamps to the end of the root's four children, giving X ordinal 3.
            Assert.Equal("A0 B1 D2 X3", Order(p, Guid.Empty));
            Assert.Equal("C0", Order(p, ids["A"]));
            Host.NewRequest();
            // Guid.Empty as the parent stores a null Parent.
            Assert.Null(((CmsPage)p.GetPage(x, false)).Parent);
        }

        [Fact]
        public void SetParentKeepingOrdinalNumberLeavesNoTwins()
        {
            DefaultProvider p = Host.Start();
            Dictionary<string, Guid> ids = Siblings(p, Guid.Empty, "A", "B");
            Siblings(p, ids["A"], "X", "Y");
            // B is 1 at the root and asks for 1 under A, where Y is already 1
            p.SetParent(ids["B"], ids["A"], 1);
            // B keeps asking for 1 under A. X stays at 0 and Y moves from 1 to 2, so no two
            // siblings share an ordinal.
            Assert.Equal("X0 B1 Y2", Order(p, ids["A"]));
            Assert.Equal("A0", Order(p, Guid.Empty));
        }

        [Fact]
        public void DeletePageTakesSubtreeAndRenumbers()
        {
            DefaultProvider p = Host.Start();
            Dictionary<string, Guid> ids = Siblings(p, Guid.Empty, "A", "B");
            Dictionary<string, Guid> kids = Siblings(p, ids["A"], "C", "D");
            foreach (Guid id in new[] { ids["A"], kids["C"] })
            {
                CmsPage edit = (CmsPage)p.GetPage(id, true);
                // A and C each get a URL and a header control, so after deletion both kinds of row
                // can be checked for leftovers.
                edit.AddUrl("~/u" + id);
                edit.AddHeaderControl(new HtmlMeta());
                p.SavePage(edit);
            }
            Host.NewRequest();
            // The store is reached through B, a page that survives the deletion, so it can still
            // be queried afterwards.
            OdbDataProvider store = ((IOdbView)p.GetPage(ids["B"], false)).Provider;
            Assert.Equal(2, Count<HeaderControl>(store));
            List<string> events = Record(p);

            p.DeletePage(ids["A"]);
            Host.NewRequest();
            foreach (Guid id in new[] { ids["A"], kids["C"], kids["D"] })
            {
                Assert.Null(p.GetPage(id, false));
                Assert.Null(p.GetCmsPage(id));
            }
            Assert.Empty(p.GetUrls());
            Assert.Equal(0, Count<HeaderControl>(store));
            // Only B's content row is left after A and its children C and D are removed.
            Assert.Equal(1, Count<PageContentBase>(store));
            Assert.Equal("B0", Order(p, Guid.Empty));
            // Deleting A removes three pages but raises a single DeletePage.
            Assert.Equal(new[] { "DeletePage" }, events);
        }

        private static int Count<T>(OdbDataProvider store) where T : class, IOdbClass
        {
            // Loads every stored T straight from the store through a Query, so rows are counted
            // whichever page they belonged to.
            Query<T> q = new Query<T>();
            q.Provider = store;
            q.LoadAll();
            return q.Count;
        }

        [Fact]
        public void DuplicatePageCopiesTitlesControlsAndChildren()
        {
            DefaultProvider p = Host.Start();
            ICmsPage src = Host.NewPage(p, "P", Guid.Empty, 0);
            Host.NewPage(p, "Q", src.ID, 0);
            CmsPage edit = (CmsPage)p.GetPage(src.ID, true);
            edit.Title = "T";
            p.SavePage(edit);
            Host.NewRequest();
            edit = (CmsPage)p.GetPage(src.ID, true);
            StagedPage staged = (StagedPage)((StagedPage)edit.Staged).CheckOut();
            staged.AddControl("Content", typeof(Literal), "lit1");
            // The control's ID is kept so the copy can be shown to hold a new ID, not the
            // source's.
            Guid srcControl = staged.Controls[0].ID;

            Host.NewRequest();
            // Called with true and Guid.Empty as the parent. The copy ends up at the root with the
            // child Q copied.
            ICmsPage copy = p.DuplicatePage((ICmsPage)p.GetPage(src.ID, false), "P2", true, Guid.Empty);
            p.SavePage(copy);

            Host.NewRequest();
            CmsPage p2 = (CmsPage)p.GetChildPageByName(Guid.Empty, "p2");
            Assert.Equal("T", p2.Title);
            // The title is copied from the source, while MenuName comes from the new name P2.
            Assert.Equal("P2", p2.MenuName);
            Assert.Single(p2.Controls);
            Assert.NotEqual(srcControl, p2.Controls[0].ID);
            Assert.Equal("Q", p2.Pages.Cast<CmsPage>().Single().Name);
            // The source still has its own Q, so the child was copied, not moved.
            Assert.Equal("Q", ((CmsPage)((CmsPage)p.GetPage(src.ID, false)).Pages[0]).Name);
        }

        [Fact]
        public void ExecutingCancelsSaveAndDelete()
        {
            DefaultProvider p = Host.Start();
            Guid kept = Host.NewPage(p, "Kept", Guid.Empty, 0).ID;
            List<string> cancelled = new List<string>();
            List<string> events = Record(p);
            // Every command is cancelled. Saving a new page goes through the "CreatePage" command,
            // which is what gets cancelled here.
            p.Executing += (s, e) => { cancelled.Add(e.CommandName); e.Cancel = true; };

            p.SavePage(p.CreatePage("Lost", Guid.Empty));
            p.DeletePage(kept);

            Host.NewRequest();
            Assert.Null(p.GetChildPageByName(Guid.Empty, "lost"));
            Assert.NotNull(p.GetPage(kept, false));
            Assert.Equal(new[] { "CreatePage", "DeletePage" }, cancelled);
            // Cancelled commands raise no Executed event.
            Assert.Empty(events);
        }

        [Fact]
        public void ExecutedReportsCreateUpdateDelete()
        {
            DefaultProvider p = Host.Start();
            List<ExecutedEventArgs> seen = new List<ExecutedEventArgs>();
            p.Executed += (s, e) => seen.Add(e);

            // a Normal page: no PublishNew
            ICmsPage page = Host.NewPage(p, "N", Guid.Empty, 0);
            CmsPage edit = (CmsPage)p.GetPage(page.ID, true);
            edit.Title = "x";
            p.SavePage(edit);
            // The delete comes in the same request as the save, and each of the three commands
            // still raises its own event.
            p.DeletePage(page.ID);

            Assert.Equal(new[] { "CreatePage", "UpdatePage", "DeletePage" },
                seen.Select(e => e.CommandName));
            Assert.All(seen, e => Assert.Equal(page.ID, e.ID));
            // ItemType is the interface ICmsPage, not the concrete CmsPage class.
            Assert.All(seen, e => Assert.Equal(typeof(ICmsPage), e.ItemType));
        }

        [Fact]
        public void PageFromAnotherProviderIsRefused()
        {
            DefaultProvider first = Host.Start();
            ICmsPage page = Host.NewPage(first, "A", Guid.Empty, 0);
            DefaultProvider other = Host.Start();
            try
            {
                // Both save and delete refuse a page that the first provider loaded.
                Assert.Throws<InvalidOperationException>(() => other.SavePage(first.GetPage(page.ID, true)));
                Assert.Throws<InvalidOperationException>(() => other.DeletePage(first.GetPage(page.ID, true)));
                // not among the siblings this provider lists
                Assert.Throws<InvalidOperationException>(() => other.SetPageOrdinal((ICmsPage)first.GetPage(page.ID, true), 3));
                // None of the refused calls touched the page in the first provider.
                Assert.NotNull(first.GetPage(page.ID, false));
            }
            finally
            {
                // The request is closed even if an assertion fails, so the next test does not
                // start inside it.
                Host.NewRequest();
            }
        }
    }
}
