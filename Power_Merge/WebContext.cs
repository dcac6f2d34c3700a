/*
 * Gives the application a typed handle to the shared web context by casting the base class's
 * current instance.
 */
using System.ServiceModel.DomainServices.Client.ApplicationServices;

namespace Power_Merge
{
    public sealed class WebContext : WebContextBase
    {
		public WebContext()
		{
		}

		public static new WebContext Current
        {
			get
			{
				return (WebContext) WebContextBase.Current;
			}
		}
	}
}
