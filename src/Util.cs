using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;

namespace RRSClientWebApp
{
    public class Util
    {


        //////////////////// PUBLIC METHODS SECTION ////////////////


        public string getColumnsListFromAPIUrl(string restEndpointUrl)
        {

            //convert the given REST URL (a request/response endpoint) to odata
            string odata = convertRestToOdata(restEndpointUrl);

            //use the OData URL to get the columns names
            return getColumnListUsingOData(odata);


        }


        /////////////////// PRIVATE METHODS SECTION /////////////////////////////


        //Convert rest endpoint to odata $metadata endpoint
        private string convertRestToOdata(string restEndpointUrl)
        {
            //split string at forward slash delimter
            var splitValues = restEndpointUrl.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

            //reconstitute the rest url into an OData endpoint url (in the format of V2.5)
            string odataURL = splitValues[0] + "//" + splitValues[1] + "/odata/" + splitValues[2] + "/" + splitValues[3] + "/" + splitValues[4] + "/" + splitValues[5] + "/$metadata";

            return odataURL;
        }



        //call the OData API METADATA and return a CSV list of columns
        private string getColumnListUsingOData(string odata)
        {



            string result = "";

            Stream objStream;
            WebRequest objWebRequest = null;
            WebResponse objWebResponse = null;

            //for odata payload
            try
            {
                objWebRequest = WebRequest.Create(odata);
                objWebRequest.Method = "GET";

                // The content type is set on a GET with no body and has no effect on the metadata
                // reply.
                objWebRequest.ContentType = "application/json; charset=utf-8";

                // Create Stream object.
                objWebResponse = objWebRequest.GetResponse();
                objStream = objWebResponse.GetResponseStream();


            }
            catch (Exception exc)
            {
                // Thrown, not returned, so that callers never take the error text for a column list.
                throw new WebException("Failed to connect to REST API endpoint: " + exc.Message + ". Please check the URL", exc);
            }

            // The response is never disposed directly; only the stream is closed through the
            // reader.
            using (StreamReader reader = new StreamReader(objStream))
            {
                string line;
                bool first = true;

                while ((line = reader.ReadLine()) != null)
                {

                    var searchText = new string[] { "Parameter Name=" };
                    var endOfText = new string[] { " Type" };
                    // Only lines that contain "Parameter Name=" are used; each one gives at most
                    // one name, taken from the text after the first match.
                    var lineArray = line.Split(searchText, StringSplitOptions.RemoveEmptyEntries);

                    if (lineArray.Length > 1)
                    {

                        //Get just the parameter name section (remove anything after type i.e. <float>,<double> )
                        var paramName = lineArray[1].Split(endOfText, StringSplitOptions.RemoveEmptyEntries)[0];

                        // Strips the quotes around the name, e.g. "\"Age\"" becomes Age.
                        paramName = RemoveSpecialCharacters(paramName);

                        //add to a CSV string of columns
                        if (first)
                        {
                            result += paramName;
                            first = false;
                        }
                        else
                            result = result + "," + paramName;
                    }


                }
            }


            return result;
        }





        /////////////////////////////////// HELPER METHODS SECTION/////////////////////////////////////////////////////


        /// <summary>
        /// Strip off unnecessary characters in the input
        /// </summary>
        /// <param name="input">Input string</param>
        /// <returns>string minus special characters</returns>
        public static string RemoveSpecialCharacters(string input)
        {
            // Only quotes and spaces at either end go: the name itself is the service's column name.
            var regEx = new Regex(@"^[\s'""]+|[\s'""]+$",
                                    RegexOptions.IgnoreCase
                                  | RegexOptions.Compiled
                                  | RegexOptions.CultureInvariant);
            return regEx.Replace(input, string.Empty);
        }








    }
}
