// Page history and rollback, language versions and workflow, run through
// DefaultProvider and the objects it returns, as the host would call them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Pair = System.Web.UI.Pair;
using System.Web.UI.WebControls;
using Telerik.Cms;
using Telerik.Localization;
using Telerik.Localization.Configuration;
using Telerik.Workflow;
using Xunit;

namespace Telerik.Cms.Data.Tests
{
    /// <summary>
    /// Every test runs inside AsAlice, so the UI culture and whatever Host.As sets up are put back
    /// even when an assertion throws. Tests that switch the culture part-way through rely on this.
    /// </summary>
    public class HistoryLanguageWorkflowTests
    {
        /// <summary>Runs <paramref name="test"/> as "alice" under the UI culture, restoring both.</summary>
        private static void AsAlice(string uiCulture, Action test)
        {
            // The culture is saved before the action runs. Several tests set CurrentUICulture
            // themselves, and restoring this saved value also undoes their changes.
            CultureInfo ui = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo(uiCulture);
                Host.As("alice", test);
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = ui;
                // Ends on a fresh Host.NewRequest, the same call the tests use between steps, so
                // the next test does not start in the request this one finished in.
                Host.NewRequest();
            }
        }

        /// <summary>Check out and add a control in one request, check in in the next.</summary>
        private static void Edit(DefaultProvider provider, Guid id, Type control)
        {
            Host.NewRequest();
            // The cast gives the version CheckOut returns for editing. With allowPageHistory each
            // check-out yields a new version number; without it the same row is reused (compare
            // the tests with and without history below).
            StagedPage staged = (StagedPage)((StagedPage)provider.GetPage(id, true).Staged).CheckOut();
            staged.AddControl("Content", control, "c");
            // The check-in comes in a later request and goes through a newly fetched page, not
            // through the staged object from the check-out request.
            Host.NewRequest();
            provider.GetPage(id, true).Staged.CheckIn();
            // Callers read the checked-in result in a request of their own.
            Host.NewRequest();
        }

        /// <summary>
        /// Joins control type names in list order, e.g. "Literal,Label,Button". An empty list gives
        /// an empty string, which is why assertions on empty pages use Assert.Empty instead.
        /// </summary>
        private static string Types(IList<ICmsWebControl> controls)
        {
            return string.Join(",", controls.Select(c => ((CmsWebControl)c).ControlType.Name));
        }

        /// <summary>
        /// Keeps the order the history comes back in, so comparing against an array also checks the
        /// newest-first ordering.
        /// </summary>
        private static int[] Versions(IEnumerable<IStagedPage> history)
        {
            return history.Select(h => ((StagedPage)h).Version).ToArray();
        }

        [Fact]
        public void HistoryListsVersionsNewestFirstAndRollbackPublishesAnOlderOne()
        {
            AsAlice("en-US", () =>
            {
                DefaultProvider provider = Host.Start("allowPageHistory", "true");
                Guid id = Host.NewPage(provider, "a", Guid.Empty, 0).ID;
                Edit(provider, id, typeof(Literal));
                Edit(provider, id, typeof(Label));
                Edit(provider, id, typeof(Button));

                // Opened with true because rollback needs a transaction (next test). Each Edit
                // added one control, so version 2 holds Literal, version 3 Literal and Label, and
                // version 4 all three.
                CmsPage page = (CmsPage)provider.GetPage(id, true);
                // the first check-out also keeps the state before it as version 1
                Assert.Equal(new[] { 4, 3, 2, 1 }, Versions(page.GetAllHistory()));
                int total;
                // GetHistory skips one row and takes two from the newest-first list 4,3,2,1,
                // giving 3,2. The out total still counts all four rows.
                Assert.Equal(new[] { 3, 2 }, Versions(page.GetHistory(1, 2, out total)));
                Assert.Equal(4, total);
                Assert.Equal("Literal,Label,Button", Types(page.Controls));

                ((StagedPage)page.GetVersion(2)).Rollback();

                // After rolling back to version 2, versions 3 and 4 are gone from the history. The
                // published controls are version 2's alone.
                Host.NewRequest();
                page = (CmsPage)provider.GetPage(id, false);
                Assert.Equal(new[] { 2, 1 }, Versions(page.GetAllHistory()));
                Assert.Equal("Literal", Types(page.Controls));
                // Publish skips its bump when the newest staged row is deleted:
                // the published version stays that of the staged row it came from
                Assert.Equal(2, page.CurrentLanguageVersion.Version);
            });
        }

        [Fact]
        public void OlderVersionCheckedInIsRepublishedOnTopAndUndoDropsTheNewVersion()
        {
            AsAlice("en-US", () =>
            {
                DefaultProvider provider = Host.Start("allowPageHistory", "true");
                Guid id = Host.NewPage(provider, "a", Guid.Empty, 0).ID;
                Edit(provider, id, typeof(Literal));
                Edit(provider, id, typeof(Label));

                // rollback needs a transaction: a page read for display has none
                CmsPage page = (CmsPage)provider.GetPage(id, false);
                Assert.Throws<InvalidOperationException>(() => ((StagedPage)page.GetVersion(2)).Rollback());

                // checking in an older version (no rollback) publishes it above the newest one
                Host.NewRequest();
                ((CmsPage)provider.GetPage(id, true)).GetVersion(2).CheckIn();
                Host.NewRequest();
                page = (CmsPage)provider.GetPage(id, false);
                // Version 2 no longer appears on its own. The new top version 4 carries its
                // controls (Literal only), and version 3 stays below it unchanged.
                Assert.Equal(new[] { 4, 3, 1 }, Versions(page.GetAllHistory()));
                Assert.Equal(4, page.CurrentLanguageVersion.Version);
                Assert.Equal("Literal", Types(page.Controls));

                // with history, undoing a check-out deletes the version it created
                Host.NewRequest();
                StagedPage staged = (StagedPage)((StagedPage)provider.GetPage(id, true).Staged).CheckOut();
                // The number continues from the newest version 4, not from the version that was
                // checked in last.
                Assert.Equal(5, staged.Version);
                staged.AddControl("Content", typeof(Button), "b");
                Host.NewRequest();
                ((StagedPage)provider.GetPage(id, true).Staged).UndoCheckOut();
                Host.NewRequest();
                page = (CmsPage)provider.GetPage(id, false);
                // The Button added while checked out is gone, and the history is back to 4,3,1.
                // Locked being false shows the undo also released the check-out.
                Assert.Equal(new[] { 4, 3, 1 }, Versions(page.GetAllHistory()));
                Assert.False(((StagedPage)page.Staged).Locked);
            });
        }

        [Fact]
        public void WithoutHistoryCheckOutReusesTheStagedRowAndUndoCopiesThePublishedBack()
        {
            AsAlice("en-US", () =>
            {
                DefaultProvider provider = Host.Start();
                Guid id = Host.NewPage(provider, "a", Guid.Empty, 0).ID;
                Edit(provider, id, typeof(Literal));
                Edit(provider, id, typeof(Label));

                CmsPage page = (CmsPage)provider.GetPage(id, false);
                Assert.Equal(new[] { 1 }, Versions(page.GetAllHistory()));
                Assert.Equal("Literal,Label", Types(page.Controls));

                Host.NewRequest();
                StagedPage staged = (StagedPage)((StagedPage)provider.GetPage(id, true).Staged).CheckOut();
                // Without allowPageHistory, both edits and this check-out keep version 1, matching
                // the single-entry history asserted above.
                Assert.Equal(1, staged.Version);
                staged.AddControl("Content", typeof(Button), "b");
                Host.NewRequest();
                ((StagedPage)provider.GetPage(id, true).Staged).UndoCheckOut();
                Host.NewRequest();
                page = (CmsPage)provider.GetPage(id, false);
                Assert.Equal(new[] { 1 }, Versions(page.GetAllHistory()));
                // This reads Staged, not the published Controls, because undo copies the published
                // content back over the staged row. The Button added during the check-out is
                // therefore gone.
                Assert.Equal("Literal,Label", Types(((StagedPage)page.Staged).Controls));
                Assert.False(((StagedPage)page.Staged).Locked);
            });
        }

        [Fact]
        public void TitleSavedInAnotherCultureGoesToItsOwnLanguageVersion()
        {
            AsAlice("en-US", () =>
            {
                DefaultProvider provider = Host.Start();
                Guid id = Host.NewPage(provider, "a", Guid.Empty, 0).ID;
                // The page is opened for editing (true) while the UI culture is en-US, so this
                // title goes to the version en-US maps to.
                CmsPage page = (CmsPage)provider.GetPage(id, true);
                page.Title = "Home";
                provider.SavePage(page);

                Host.NewRequest();
                // The culture is switched between requests, so this GetPage and SavePage work on
                // the de-DE language version rather than the one saved above.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("de-DE");
                page = (CmsPage)provider.GetPage(id, true);
                page.Title = "\u00dcber";
                provider.SavePage(page);

                Host.NewRequest();
                // 1031 is the LCID of de-DE, so the German title sits in its own language version.
                Assert.Equal("\u00dcber", ((CmsPageContent)provider.GetPageLanguageVersion(id, 1031)).Title);
                // The en-US title was stored under LCID 127, the invariant culture's, not under
                // en-US's own LCID.
                Assert.Equal("Home", ((CmsPageContent)provider.GetPageLanguageVersion(id, 127)).Title);
                Assert.Equal("\u00dcber", ((CmsPage)provider.GetPage(id, false)).Title);
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
                Host.NewRequest();
                // The culture is set back before the new request starts, so this read uses en-US
                // again and returns the invariant title.
                Assert.Equal("Home", ((CmsPage)provider.GetPage(id, false)).Title);
            });
        }

        [Fact]
        public void LanguageVersionsFallBackToInvariantAndOneCanBeDeleted()
        {
            AsAlice("en-US", () =>
            {
                DefaultProvider provider = Host.Start();
                Guid id = Host.NewPage(provider, "a", Guid.Empty, 0).ID;
                Edit(provider, id, typeof(Literal));
                // The culture changes after Edit's final request. Saving the unchanged page under
                // de-DE then creates a de-DE version next to the invariant one.
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("de-DE");
                provider.SavePage(provider.GetPage(id, true));
                Host.NewRequest();
                CmsPage page = (CmsPage)provider.GetPage(id, false);
                Assert.Equal(new[] { 127, 1031 }, page.LanguageVersions.Keys.OrderBy(k => k).ToArray());
                Assert.Equal(1031, page.CurrentLanguageVersion.LangID);
                Assert.True(page.HasCurrentLanguageVersion);
                // The new de-DE version has no controls, even though the invariant version has the
                // Literal from Edit.
                Assert.Empty(page.Controls);

                // the default culture's content is the invariant version's
                Host.NewRequest();
                StagedPage staged = (StagedPage)((StagedPage)provider.GetPage(id, true).Staged).CheckOut();
                // The copy goes into the checked-out de-DE version, which afterwards lists the
                // Literal it lacked before.
                staged.CopyFromLanguage(CultureInfo.GetCultureInfo("en-US").LCID);
                Host.NewRequest();
                Assert.Equal("Literal", Types(((StagedPage)provider.GetPage(id, false).Staged).Controls));

                // a culture with no version of its own reads the invariant one
                Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("fr-FR");
                Host.NewRequest();
                page = (CmsPage)provider.GetPage(id, false);
                // fr-FR has no version of its own, so the current version falls back to LCID 127
                // and HasCurrentLanguageVersion turns false.
                Assert.Equal(127, page.CurrentLanguageVersion.LangID);
                Assert.False(page.HasCurrentLanguageVersion);

                List<ExecutedEventArgs> executed = new List<ExecutedEventArgs>();
                EventHandler<ExecutedEventArgs> handler = (sender, e) => executed.Add(e);
                // CmsManager.Executed is static, so the handler is removed in finally. Otherwise
                // it would keep collecting events from later tests.
                CmsManager.Executed += handler;
                try
                {
                    page.DeleteLanguageVersion(page.LanguageVersions[1031]);
                }
                finally
                {
                    CmsManager.Executed -= handler;
                }
                ExecutedEventArgs deleted = executed.Single(e => e.CommandName == "DeleteLanguageVersion");
                Assert.Equal(id, deleted.ID);
                // Item is a System.Web.UI.Pair whose First holds the culture name of the deleted
                // version.
                Assert.Equal("de-DE", ((Pair)deleted.Item).First);
                Host.NewRequest();
                // Only the de-DE version is removed; the invariant one the page falls back to
                // stays.
                Assert.Null(provider.GetPageLanguageVersion(id, 1031));
                Assert.NotNull(provider.GetPageLanguageVersion(id, 127));
            });
        }

        [Fact]
        public void CurrentCultureFollowsPersistenceMode()
        {
            // PersistenceMode and DefaultCulture are static and shared by all tests. Both are
            // captured here, before any change, and restored in the finally block below.
            PersistenceMode mode = LocalizationManager.PersistenceMode;
            CultureInfo defaultCulture = LocalizationManager.DefaultCulture;
            AsAlice("de-DE", () =>
            {
                try
                {
                    DefaultProvider provider = Host.Start();
                    LocalizationManager.PersistenceMode = PersistenceMode.Database;
                    // In Database mode the UI culture de-DE is returned while it differs from the
                    // default culture.
                    Assert.Equal("de-DE", provider.GetCurrentCulture().Name);
                    LocalizationManager.DefaultCulture = CultureInfo.GetCultureInfo("de-DE");
                    // Once de-DE is itself the default culture, GetCurrentCulture gives the
                    // invariant culture, where the earlier tests found the default culture's
                    // content stored.
                    Assert.Equal(CultureInfo.InvariantCulture, provider.GetCurrentCulture());
                    LocalizationManager.DefaultCulture = defaultCulture;
                    LocalizationManager.PersistenceMode = PersistenceMode.Headers;
                    // In Headers mode the result is invariant even though the UI culture is de-DE
                    // and no longer the default.
                    Assert.Equal(CultureInfo.InvariantCulture, provider.GetCurrentCulture());
                }
                finally
                {
                    LocalizationManager.PersistenceMode = mode;
                    LocalizationManager.DefaultCulture = defaultCulture;
                }
            });
        }

        [Fact]
        public void CheckInStartsWorkflowAndApprovedPageIsPublished()
        {
            AsAlice("en-US", () =>
            {
                // The arguments are passed to Host.Start as name/value pairs: workflow switched
                // on, plus the workflow type to use.
                DefaultProvider provider = Host.Start("allowPageWorkflow", "true", "pageWorkflowType", "Telerik.Workflow.PageWorkflow, Telerik");
                Guid id = Host.NewPage(provider, "a", Guid.Empty, 0).ID;
                Host.NewRequest();
                StagedPage staged = (StagedPage)((StagedPage)provider.GetPage(id, true).Staged).CheckOut();
                staged.AddControl("Content", typeof(Literal), "c");
                staged.CheckOut();
                // The check-in happens in the same request as the check-out, unlike Edit.
                staged.CheckIn();

                Host.NewRequest();
                CmsPage page = (CmsPage)provider.GetPage(id, false);
                Guid workflowId = page.WorkflowID;
                Assert.NotEqual(Guid.Empty, workflowId);
                // With workflow on, the check-in started a workflow (WorkflowStatus 1) instead of
                // publishing, so the published page still has no controls.
                Assert.Equal(1, page.CurrentLanguageVersion.WorkflowStatus);
                Assert.Empty(page.Controls);
                Assert.True(page.GetWorkflow().IsStarted);
                // The workflow ID stored on the page leads back to it through GetPageByWorkflow.
                Assert.Equal(id, provider.GetPageByWorkflow(workflowId).ID);

                Host.NewRequest();
                ((CmsPage)provider.GetPage(id, true)).UpdateStatus(ApprovalStatus.Approved);
                Host.NewRequest();
                // The status is stored as an int, so the enum is cast for the comparison.
                Assert.Equal((int)ApprovalStatus.Approved, ((CmsPage)provider.GetPage(id, false)).CurrentLanguageVersion.WorkflowStatus);

                Host.NewRequest();
                ((CmsPage)provider.GetPage(id, true)).Publish();
                Host.NewRequest();
                page = (CmsPage)provider.GetPage(id, false);
                // Only the explicit Publish makes the Literal visible.
                Assert.Equal("Literal", Types(page.Controls));
                // Publishing clears the page's workflow ID and sets status 5. The old workflow ID
                // then finds no page.
                Assert.Equal(Guid.Empty, page.WorkflowID);
                Assert.Equal(5, page.CurrentLanguageVersion.WorkflowStatus);
                Assert.Null(provider.GetPageByWorkflow(workflowId));
            });
        }
    }
}
