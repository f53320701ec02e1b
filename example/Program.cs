// Does the host's part: builds the provider's settings as the host's configuration would give
// them, starts the provider, and prints what it then serves (the page tree and the templates).
using System;
using System.Collections;
using System.Collections.Specialized;
using Telerik.Cms;
using Telerik.Cms.Data;

/// <summary>
/// Seeds a home page with a child page when the root, given as Guid.Empty, holds no pages, then
/// prints the templates and walks the page tree depth first. Initialize runs before any other
/// provider call.
/// </summary>
class Program
{
    static void Main()
    {
        NameValueCollection config = new NameValueCollection();
        config.Add("connectionStringName", "Cms");
        config.Add("description", "Page storage");
        config.Add("allowPageHistory", "true");

        DefaultProvider provider = new DefaultProvider();
        provider.Initialize("Cms", config);

        // Guid.Empty is the parent ID used for top-level pages, both when listing them here and
        // when the home page is created.
        if (provider.GetPages(Guid.Empty).Count == 0)
        {
            CmsPage home = (CmsPage)provider.CreatePage("Home", Guid.Empty);
            home.Title = "Welcome";
            home.Template = (IPageTemplate)provider.GetPage(provider.GetTemplate("default").ID, false);
            provider.SavePage(home);
            provider.SavePage(provider.CreatePage("About", home.ID));
        }

        Console.WriteLine("Templates:");
        foreach (CmsTemplateContent template in provider.GetTemplates())
            Console.WriteLine("  {0} ({1}, theme {2})", template.Name, template.MasterPage, template.Theme);

        Console.WriteLine("Pages:");
        PrintPages(provider, Guid.Empty, "  ");
    }

    static void PrintPages(DefaultProvider provider, Guid parentId, string indent)
    {
        foreach (CmsPage page in provider.GetPages(parentId))
        {
            Console.WriteLine("{0}{1} \"{2}\" {3}", indent, page.Name, page.Title, page.StaticUrl);
            // Each level adds two spaces to the indent, and the recursion stops at pages for which
            // GetPages returns nothing.
            PrintPages(provider, page.ID, indent + "  ");
        }
    }
}
