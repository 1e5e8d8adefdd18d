namespace RRSClientWebApp
{


    public partial class Default
    {

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Label lblAppName;

        protected global::System.Web.UI.WebControls.PlaceHolder PlaceHolder1;

        protected global::System.Web.UI.WebControls.Button btnSubmit;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divResult;
    }
}
