using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Configuration;

namespace RRSClientWebApp
{



    public partial class Default : System.Web.UI.Page
    {



        /// <summary>
        /// Request payload for the score call: feature names to typed values, plus global
        /// parameters that are always sent empty.
        /// </summary>
        public class ScoreData
        {
            public Dictionary<string, string> FeatureVector { get; set; }
            public Dictionary<string, string> GlobalParameters { get; set; }
        }

        /// <summary>
        /// Top-level score body; the Id is a fixed label and Instance carries the actual inputs.
        /// </summary>
        public class ScoreRequest
        {
            public string Id { get; set; }
            public ScoreData Instance { get; set; }
        }

        public Dictionary<string, string> FeatureVector { get; set; }
        public Dictionary<string, string> GlobalParameters { get; set; }
        private string webServicePostUrl; //working URL of web service (used in combination with a token)

        /// <summary>
        /// Runs on every request, postbacks included, so the dynamic textboxes are rebuilt before
        /// the click handler reads their values.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            // App settings are read by position, so web.config must keep name, URL and API key in
            // that order.
            string appName = WebConfigurationManager.AppSettings[0];


            //the first app setting holds the application name, which tells apart several applications on the same domain
            lblAppName.Text = appName;

            Util util = new Util();

            //read data from web.config file
            webServicePostUrl = WebConfigurationManager.AppSettings[1];


            //get all columns names for Request-Response Service (RRS) rest end point
            // The metadata lookup uses the URL as configured, before any /execute to /score
            // rewrite.
            string columns;
            try
            {
                columns = util.getColumnsListFromAPIUrl(webServicePostUrl);
            }
            catch (WebException exc)
            {
                // No fields can be built: the reason is shown in their place
                divResult.InnerText = exc.Message;
                return;
            }



            AddColumnsToInputForm(columns);


        }



        //add columns supplied from the web service to the html form so they are dynamically produced
        private void AddColumnsToInputForm(string columnList)
        {
            // An empty list still yields one field with an empty name.
            var columnArray = columnList.Split(',');

            for (int i = 0; i < columnArray.Length; i++)
            {
                AddControl(columnArray[i]);
            }
        }


        //add a textbox and label to the form - based on the values in the columns array
        private void AddControl(string name)
        {

            //Create Label and add to Placeholder
            Label lbl = new Label();
            lbl.Text = name;
            // The label ID gets a prefix so it cannot collide with the textbox ID, which is the
            // bare column name.
            lbl.ID = "lbl" + name;
            PlaceHolder1.Controls.Add(lbl);

            //Create Literal and add to Placeholder
            Literal ltr = new Literal();
            ltr.Text = ": ";
            PlaceHolder1.Controls.Add(ltr);

            //Create TextBox and add to Placeholder
            TextBox txt = new TextBox();
            //set the Txt box id to Column name
            txt.ID = name;
            // Duplicate column names give duplicate control IDs, which the page rejects when
            // rendering.
            PlaceHolder1.Controls.Add(txt);

            //Create Literal and add to Placeholder
            Literal ltr1 = new Literal();
            ltr1.Text = "<br/>";
            PlaceHolder1.Controls.Add(ltr1);

        }
        /////////////////////////////////////////// Button Click ///////////////////////////////////////////////////////

        protected void btnSubmit_Click(object sender, EventArgs e)
        {

            // Values must be read before the URL is rewritten; neither step depends on the other's
            // result.
            var columnsAndValueDictionary = getColumnsAndValues();

            // The return value is ignored; the method works by updating webServicePostUrl in
            // place.
            setPostURLString();


            //call web service
            InvokeRequestResponseService(columnsAndValueDictionary).Wait();



        }


        //replace /execute with /score for RRS (V2.5) end points
        private string setPostURLString()
        {
            // Only a match after the first character is rewritten; a URL starting with /execute or
            // lacking it is left unchanged.
            int pos = webServicePostUrl.IndexOf("/execute");
            if (pos > 0)
            {
                // Keeps everything before /execute, e.g. ".../jobs/execute?x=1" becomes ".../jobs/score".
                webServicePostUrl = webServicePostUrl.Substring(0, pos) + "/score";


            }


            return webServicePostUrl;
        }

        //get the columns and their values from the web form
        private Dictionary<string, string> getColumnsAndValues()
        {
            //columns
            var columnsDictionary = new Dictionary<string, string>();

            // Only controls with an ID count, so the label and literals are skipped through their
            // type check and the textboxes become the keys.
            foreach (Control cntrl in this.PlaceHolder1.Controls)
            {
                var key = "";
                var value = "";

                if (cntrl.ID != null)
                {
                    key = cntrl.ID;

                    //is it a textbox or dropdown?
                    if (cntrl is TextBox || cntrl is DropDownList)
                    {
                        if (cntrl is TextBox)
                        {
                            TextBox txtElem = cntrl as TextBox;

                            // An empty textbox is still sent, as an empty string.
                            if (txtElem.Text != "")
                            {
                                value = txtElem.Text;
                            }
                        }

                        if (cntrl is DropDownList)
                        {
                            DropDownList lstElem = cntrl as DropDownList;

                            if (lstElem.SelectedIndex != -1)
                            {
                                value = lstElem.SelectedValue;
                            }
                        }

                        // Add throws on a duplicate key, which duplicate IDs would already have
                        // prevented.
                        columnsDictionary.Add(key, value);
                    }

                }
            }

            return columnsDictionary;
        }


        private async Task InvokeRequestResponseService(Dictionary<string, string> columnsDictionary)
        {
            //Get the API key (used for the web service)
            var key = WebConfigurationManager.AppSettings[2];


            // A new client per call, disposed when the response has been handled.
            using (var client = new HttpClient())
            {
                //build the RRs score: the Feature part (headings and values) and empty global parameters for the API
                var scoreData = new ScoreData()
                {
                    FeatureVector = columnsDictionary,
                    GlobalParameters = new Dictionary<string, string>()
                };

                var scoreRequest = new ScoreRequest()
                {
                    Id = "score00001",
                    Instance = scoreData
                };

                // The API key is sent as a bearer token on every request from this client.
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", key);

                //baseURL - the Web service post URL
                client.BaseAddress = new Uri(webServicePostUrl);

                //Invoke the web service
                HttpResponseMessage response = await client.PostAsJsonAsync("", scoreRequest).ConfigureAwait(false);


                if (response.IsSuccessStatusCode)
                {
                    var strResult = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    divResult.InnerText = "Result: " + strResult;
                }
                else
                {
                    divResult.InnerText = string.Format("The request failed with status code: {0}", response.StatusCode);

                    // Print the headers - they include the request ID and the timestamp,
                    // which are useful for debugging the failure
                    divResult.InnerText += Environment.NewLine + response.Headers.ToString();

                    var responseContent = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                    divResult.InnerText += responseContent;
                }

            }
        }




    }
}
