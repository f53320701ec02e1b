// Staging and publishing, widgets, page <head> controls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Nolics.ORMapper.Base;
using Telerik.Cms;
using Telerik.Cms.Data;
using Telerik.Cms.Exceptions;
using Telerik.Web;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    public class StagingTests
    {
        /// <summary>
        /// Empty rewriter service type; RewriterLiteral names it so that a published page can
        /// report it.
        /// </summary>
        public class Svc : IUrlRewriterService { }

        /// <summary>
        /// The string uses .NET's "+" form for a nested type, which matches Svc's runtime full
        /// name.
        /// </summary>
        [UrlRewriterService("Telerik.Cms.Data.Tests.StagingTests+Svc")]
        public class RewriterLiteral : Literal { }

        /// <summary>
        /// Loads the page with the second argument true, the editable form that the staging calls
        /// below work on.
        /// </summary>
        static CmsPage Edit(DefaultProvider p, Guid id)
        {
            return (CmsPage)p.GetPage(id, true);
        }

        /// <summary>
        /// Casts Staged to StagedPage, checks it out for the current user and returns the
        /// checked-out staged page.
        /// </summary>
        static StagedPage CheckOut(CmsPage page)
        {
            return (StagedPage)((StagedPage)page.Staged).CheckOut();
        }

        /// <summary>
        /// Reads the published content in the current language in a new request, so it shows what
        /// check-in stored and not the staged copy.
        /// </summary>
        static CmsPageContent Published(DefaultProvider p, Guid id)
        {
            Host.NewRequest();
            return (CmsPageContent)((CmsPage)p.GetPage(id, false)).CurrentLanguageVersion;
        }

        /// <summary>"container+ordinal:controlID ..." in container, ordinal order.</summary>
        static string Layout(IList<ICmsWebControl> controls)
        {
            // Sorting by container, then by ordinal, gives a stable string: for example, two
            // Literals in Content at ordinals 0 and 1 become "Content0:lit0 Content1:lit1".
            // LoadControl builds each control to read its ID.
            return string.Join(" ", controls.Cast<CmsWebControl>().OrderBy(c => c.ContainerID).ThenBy(c => c.Ordinal)
                .Select(c => c.ContainerID + c.Ordinal + ":" + c.LoadControl().ID));
        }

        /// <summary>A page whose published version holds one Literal "lit" in "Content".</summary>
        static Guid PublishedPage(DefaultProvider p, string name)
        {
            Guid id = Host.NewPage(p, name, Guid.Empty, 0).ID;
            // The page is created beforehand; alice then adds the Literal and checks in, which
            // publishes it.
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, id));
                s.AddControl("Content", typeof(Literal), "lit");
                s.CheckOut();
                s.CheckIn();
            });
            return id;
        }

        [Fact]
        public void ControlsAreEditedThenPublished()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            List<string> events = new List<string>();
            // Records each Executed command and whether it was for this page, so the publish
            // events can be compared in order at the end.
            EventHandler<ExecutedEventArgs> executed = (o, e) => events.Add(e.CommandName + ":" + (e.ID == id));
            // CmsManager.Executed is static, so the handler is removed in finally to keep it from
            // seeing other tests.
            CmsManager.Executed += executed;
            try
            {
                Host.As("alice", () =>
                {
                    StagedPage s = CheckOut(Edit(p, id));
                    s.AddControl("Content", typeof(Literal), "lit1");
                    s.CheckOut();
                    // Inserting at ordinal 0 pushes lit1 up to ordinal 1.
                    s.AddControl("Content", typeof(Literal), 0, "lit0");
                    Assert.Equal("Content0:lit0 Content1:lit1", Layout(s.Controls));
                    s.CheckOut();
                    // Adds an already built Label instance instead of a type.
                    s.AddControl("Content", "lab", new Label { ID = "lab" });
                    s.CheckOut();
                    // Inserting at 1 shifts lit1 and lab up: lit0 at 0, mid at 1, lit1 at 2, lab
                    // at 3.
                    s.AddControl("Content", typeof(Literal), 1, "mid");
                    Assert.Equal("Content0:lit0 Content1:mid Content2:lit1 Content3:lab", Layout(s.Controls));
                    s.CheckOut();
                    // Moving the first control, lit0, into Side closes the gap in Content, so mid
                    // drops to ordinal 0.
                    s.MoveControl(s.Controls.First(), "Side", 0);
                    Assert.Equal("Content0:mid Content1:lit1 Content2:lab Side0:lit0", Layout(s.Controls));
                    // Nothing is published before CheckIn, so the published page is still New.
                    Assert.Equal(PageStatus.New, Published(p, id).Status);

                    s = CheckOut(Edit(p, id));
                    s.CheckIn();
                    CmsPageContent pub = Published(p, id);
                    Assert.Equal(Layout(s.Controls), Layout(pub.Controls));
                    // Publishing gives the published controls IDs different from the staged ones:
                    // it copies them rather than linking them.
                    Assert.Empty(pub.Controls.Select(c => c.ID).Intersect(s.Controls.Select(c => c.ID)));
                    Assert.Equal(PageStatus.Visible, pub.Status);
                    Assert.True(pub.Version > 0);
                    // Checking in a page that was never published raises Publish and then
                    // PublishNew, both for this page.
                    Assert.Equal(new[] { "Publish:True", "PublishNew:True" }, events);
                });
            }
            finally
            {
                CmsManager.Executed -= executed;
            }
        }

        [Fact]
        public void CheckOutIsLockedForAnotherUserUntilUndone()
        {
            DefaultProvider p = Host.Start();
            Guid id = PublishedPage(p, "p");
            StagedPage s = null;
            Host.As("alice", () =>
            {
                // s is kept outside the lambda so that later check-outs by other users can be
                // compared with alice's staged page.
                s = CheckOut(Edit(p, id));
                s.AddControl("Side", typeof(Label), "extra");
            });
            // bob's check-out fails with PageLockedException, and the exception names alice as the
            // lock holder.
            Host.As("bob", () => Assert.Equal("alice", Assert.Throws<PageLockedException>(() => CheckOut(Edit(p, id))).LockedByUser));
            // the lock holder re-enters it, whatever the casing
            Host.As("ALICE", () => Assert.Same(s, CheckOut(Edit(p, id))));
            // Undo drops the extra Label and leaves only the published Literal.
            s.UndoCheckOut();
            Assert.Equal("Content0:lit", Layout(s.Controls));
            // After the undo the lock is released, and bob can check out.
            Host.As("bob", () => Assert.True(CheckOut(Edit(p, id)).IsCheckedOut));
        }

        [Fact]
        public void UndoWithHistoryDropsTheNewVersion()
        {
            // With page history on, a check-out starts a version one above the published one, for
            // example published 3 gives staged 4.
            DefaultProvider p = Host.Start("allowPageHistory", "true");
            Guid id = PublishedPage(p, "p");
            int published = Published(p, id).Version;
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, id));
                Assert.Equal(published + 1, s.Version);
                s.AddControl("Side", typeof(Label), "extra");
                s.CheckOut();
                s.UndoCheckOut();
                StagedPage again = (StagedPage)Edit(p, id).Staged;
                // Undo dropped the new version, so a fresh edit read is back at the published
                // number.
                Assert.Equal(published, again.Version);
                Assert.Equal("Content0:lit", Layout(again.Controls));
                again.CheckOut();
                again.CheckIn();
            });
            // Checking in the reopened copy publishes a version above the earlier one.
            Assert.True(Published(p, id).Version > published);
        }

        [Fact]
        public void CancelledPublishLeavesThePublishedPage()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            int executed = 0;
            // Cancels only the Publish command; the second handler counts every Executed event.
            EventHandler<ExecutingEventArgs> cancel = (o, e) => e.Cancel = e.CommandName == "Publish";
            EventHandler<ExecutedEventArgs> count = (o, e) => executed++;
            CmsManager.Executing += cancel;
            CmsManager.Executed += count;
            try
            {
                Host.As("alice", () =>
                {
                    StagedPage s = CheckOut(Edit(p, id));
                    s.AddControl("Content", typeof(Literal), "lit");
                    s.CheckOut();
                    s.CheckIn();
                });
            }
            finally
            {
                CmsManager.Executing -= cancel;
                CmsManager.Executed -= count;
            }
            CmsPageContent pub = Published(p, id);
            // The cancelled publish leaves the published page empty and New, and no Executed event
            // is raised at all.
            Assert.Empty(pub.Controls);
            Assert.Equal(PageStatus.New, pub.Status);
            Assert.Equal(0, executed);
        }

        [Fact]
        public void SetTemplatePublishesTemplateAndTheme()
        {
            DefaultProvider p = Host.Start();
            IPageTemplate template = p.CreateTemplate("t");
            ((PageTemplate)template).MasterPage = "~/App_Master/t.master";
            // The template is saved with its MasterPage set, so pages using it can take that
            // master on publish.
            p.SavePage(template);
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, id));
                // An unknown template ID changes nothing, theme included, so Theme stays null.
                s.SetTemplate(Guid.NewGuid(), "ignored");
                Assert.Null(s.Theme);
                // The template and theme set on the staged page reach the published version on
                // CheckIn, along with the template's master page.
                s.SetTemplate(template.ID, "Blue");
                s.CheckIn();
            });
            CmsPageContent pub = Published(p, id);
            Assert.Equal(template.ID, pub.TemplateID);
            Assert.Equal("~/App_Master/t.master", pub.MasterPage);
            Assert.Equal("Blue", pub.Theme);
        }

        [Fact]
        public void PagePublishAndArchive()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            ((CmsPage)p.GetPage(id, false)).Publish();
            Assert.Equal(PageStatus.Visible, Published(p, id).Status);
            ((CmsPage)p.GetPage(id, false)).Archive();
            Assert.Equal(PageStatus.Archived, Published(p, id).Status);
        }

        [Fact]
        public void RemoveControlRenumbersAndKeepsControlsOtherPagesUse()
        {
            DefaultProvider p = Host.Start();
            Guid a = PublishedPage(p, "a");
            Guid b = Host.NewPage(p, "b", Guid.Empty, 1).ID;
            // Control taken from a's published version; it is later linked into b, so the two
            // pages share it.
            CmsWebControl shared = (CmsWebControl)Published(p, a).Controls[0];
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, b));
                s.AddControl("Content", typeof(Literal), "first");
                s.CheckOut();
                // Links the existing control instead of making a new one; it lands between first
                // and last.
                s.AddControl("Content", shared);
                s.CheckOut();
                s.AddControl("Content", typeof(Literal), "last");
                // Controls[0] is taken as first, the control that only b uses.
                Guid first = s.Controls[0].ID;

                s.CheckOut();
                // Removing a control that only b uses deletes it from the store and renumbers the
                // rest: lit moves to 0 and last to 1.
                s.RemoveControl(first);
                Assert.Equal("Content0:lit Content1:last", Layout(s.Controls));
                Assert.Null(p.GetControl(first, false));

                // the control also on page a's published version: only b's link goes
                s.CheckOut();
                // Only b's link goes; the control itself stays because a's published version still
                // holds it, as the final assertion shows.
                s.RemoveControl(shared.ID);
                Assert.Equal("Content0:last", Layout(s.Controls));
            });
            Assert.Equal("Content0:lit", Layout(Published(p, a).Controls));
        }

        [Fact]
        public void RepublishKeepsControlsAStagedPageShares()
        {
            DefaultProvider p = Host.Start();
            Guid a = PublishedPage(p, "a");
            Guid b = Host.NewPage(p, "b", Guid.Empty, 1).ID;
            CmsWebControl shared = (CmsWebControl)Published(p, a).Controls[0];
            Guid copy = Guid.Empty;
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, b));
                // b's staged page links a's published Literal, and b is not checked in.
                s.AddControl("Content", shared);
                // Republishing a replaces a's published control with a new copy made from staging.
                CheckOut(Edit(p, a)).CheckIn();
                // copy is that new published control, which only a uses.
                copy = Published(p, a).Controls[0].ID;
                // This second republish replaces copy in turn.
                CheckOut(Edit(p, a)).CheckIn();
            });
            // the replaced control b's staged page shares stays; the one only a used is gone
            Assert.NotNull(p.GetControl(shared.ID, false));
            Assert.Equal(shared.ID, ((StagedPage)Edit(p, b).Staged).Controls[0].ID);
            // Only a used copy, so the second republish deleted it.
            Assert.Null(p.GetControl(copy, false));
            Assert.Equal("Content0:lit", Layout(Published(p, a).Controls));
        }

        [Fact]
        public void WidgetFindEditSaveReload()
        {
            DefaultProvider p = Host.Start();
            Guid id = PublishedPage(p, "p");
            Guid ctrlId = Published(p, id).Controls[0].ID;
            // staged and published copies
            Assert.Equal(2, p.GetControls("System.Web.UI.WebControls.Literal", false).Count);
            // A shortened type name still finds both Literal copies.
            Assert.Equal(2, p.GetControls("System.Web.UI.WebControls.Lit", false).Count);
            // With the second argument true, the same type name finds nothing.
            Assert.Empty(p.GetControls("System.Web.UI.WebControls.Literal", true));
            Assert.Empty(p.GetControls("System.Web.UI.WebControls.Label", false));

            // Loads the control for editing so that its Name and properties can change.
            CmsWebControl ctrl = (CmsWebControl)p.GetControl(ctrlId, true);
            ctrl.Name = "greeting";
            CmsControlProperty idProp = ctrl.Properties.Single(x => x.Name == "ID");
            ((IOdbClass)ctrl).CurrentTransaction.Join(idProp);
            idProp.Value = "renamed";
            p.SaveControl(ctrl);

            // The control is reread in a new request, and LoadControl applies the stored ID.
            Host.NewRequest();
            ctrl = (CmsWebControl)p.GetControl(ctrlId, false);
            Assert.Equal("greeting", ctrl.Name);
            Assert.Equal("renamed", ctrl.LoadControl().ID);
        }

        [Fact]
        public void NestedPropertiesAreCopiedOnPublishAndLoaded()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            Label label = new Label { ID = "lab" };
            // Font is a nested property; Bold and Size become child rows of the Font property.
            label.Font.Bold = true;
            label.Font.Size = FontUnit.Point(14);
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, id));
                s.AddControl("Content", label);
                s.CheckOut();
                s.CheckIn();
            });
            CmsWebControl pub = (CmsWebControl)Published(p, id).Controls[0];
            CmsControlProperty font = pub.Properties.Single(x => x.Name == "Font");
            // The children are sorted before comparing because their order is not part of the
            // test: Bold=True, Size=14pt.
            Assert.Equal(new[] { "Bold=True", "Size=14pt" }, font.Properties.Select(x => x.Name + "=" + x.Value).OrderBy(x => x));
            // Each child's ParentID equals the ControlID of the Font row.
            Assert.All(font.Properties, x => Assert.Equal(font.ControlID, x.ParentID));
            // LoadControl rebuilds a Label and puts the nested values back on its Font.
            Label loaded = (Label)pub.LoadControl();
            Assert.True(loaded.Font.Bold);
            Assert.Equal(FontUnit.Point(14), loaded.Font.Size);
        }

        [Fact]
        public void UnresolvedControlsArePublishedWithoutRewriterService()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, id));
                // an .ascx can't be compiled here: naming it needs the control built
                Assert.Throws<ControlNotResolvedException>(() => s.AddControl("Content", "~/Widgets/Box.ascx", 0, "box"));
                // With no control ID, the .ascx path is stored without building the control.
                s.AddControl("Content", "~/Widgets/Box.ascx", 0, null);
                s.CheckOut();
                s.CheckIn();
            });
            CmsPageContent pub = Published(p, id);
            // TypeName keeps the virtual path as given.
            Assert.Equal("~/Widgets/Box.ascx", ((CmsWebControl)pub.Controls.Single()).TypeName);
            // No control carries a rewriter attribute yet, so the page reports no service.
            Assert.False(pub.ContainsUrlSrvc);
            Assert.Empty(pub.GetRewriterServices());
            // Both copies, staged and published, are found by the path with the second argument
            // true.
            Assert.Equal(2, p.GetControls("~/Widgets/Box.ascx", true).Count);

            Host.As("alice", () =>
            {
                StagedPage s = CheckOut(Edit(p, id));
                // RewriterLiteral carries the UrlRewriterService attribute, so after publishing
                // the page reports Svc.
                s.AddControl("Content", typeof(RewriterLiteral), "rw");
                s.CheckOut();
                s.CheckIn();
            });
            pub = Published(p, id);
            Assert.True(pub.ContainsUrlSrvc);
            Assert.Equal(new[] { typeof(Svc) }, pub.GetRewriterServices());
        }

        [Fact]
        public void HeaderControlAddSaveReload()
        {
            DefaultProvider p = Host.Start();
            Guid id = Host.NewPage(p, "p", Guid.Empty, 0).ID;
            CmsPage page = Edit(p, id);
            // Header controls are added to an edit read and saved with SavePage, with no staging.
            page.AddHeaderControl(new HtmlMeta { Name = "description", Content = "x" });
            p.SavePage(page);

            Host.NewRequest();
            page = (CmsPage)p.GetPage(id, false);
            // LoadControl rebuilds the HtmlMeta from its stored values.
            HtmlMeta meta = (HtmlMeta)((HeaderControl)page.HeaderControls.Cast<IHeaderControl>().Single()).LoadControl();
            Assert.Equal("description", meta.Name);
            Assert.Equal("x", meta.Content);
            // Adding a header control to a view read throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => page.AddHeaderControl(new HtmlMeta()));
            // On an edit read, a Label is refused with ApplicationException, while the HtmlMeta
            // above was accepted.
            Assert.Throws<ApplicationException>(() => Edit(p, id).AddHeaderControl(new Label()));
        }
    }
}
