/*
 * Presents a page and a URL string as an ICmsUrl with no stored record behind it: ID always
 * returns Guid.Empty, Ordinal -1, QueryString an empty string and Redirect false, and their
 * setters discard the value.
 */
using System;

namespace Telerik.Cms.Data
{
    public class CmsUrlDummy : ICmsUrl
    {
        private ICmsPage page;
        private string url;

        public CmsUrlDummy(ICmsPage page, string url)
        {
            this.page = page;
            this.url = url;
        }

        #region ICmsUrl Members

        public System.Guid ID
        {
            get { return System.Guid.Empty; }
        }

        public short Ordinal
        {
            get
            {
                return -1;
            }
            set
            {
                
            }
        }

        public ICmsPage Page
        {
            get { return this.page;}
        }

        public Guid PageID
        {
            
            // Casts the wrapped page to IPageBase on each read, so a null page throws
            // NullReferenceException and a page not implementing IPageBase throws
            // InvalidCastException.
            get { return ((IPageBase)page).ID; }
        }

        public string QueryString
        {
            get
            {
                return string.Empty;
            }
            set
            {
                
            }
        }

        public string Url
        {
            get
            {
                return url;
            }
            set
            {
                // Url is the only member whose setter keeps the value.
                url = value;
            }
        }

        public bool Redirect
        {
            get
            {
                return false;
            }
            set
            {
                
            }
        }

        #endregion
    }
}
