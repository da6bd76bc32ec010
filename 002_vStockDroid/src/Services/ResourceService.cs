/*
 * Returns the text of JSON files bundled as Android assets, chosen by resource name.
 * CreateResource maps four known names from Global to fixed file names and otherwise treats the
 * name as a file name. LoadFile reads that file through the asset manager of the current Forms
 * context. Any read error gives an empty string.
 */
using System;
using System.IO;
using System.Linq;
using vStock.Common.Services;

namespace vStock.Droid.Services
{
    public class ResourceService : IResourceService
    {
        public ResourceService()
        {
        }

        public string CreateResource(string resourceName)
        {
            string retVal = "";

            switch (resourceName)
            {
                case (vStock.Common.Global.RESOURCE_LEAGUES_BACK4APP):
                    retVal = LoadFile("leaguesback4app.json");
                    break;
                case (vStock.Common.Global.RESOURCE_TEAMS_BACK4APP):
                    retVal = LoadFile("teamsback4app.json");
                    break;
                case (vStock.Common.Global.RESOURCE_LEAGUES_SASHIDO):
                    retVal = LoadFile("leaguessashido.json");
                    break;
                case (vStock.Common.Global.RESOURCE_TEAMS_SASHIDO):
                    retVal = LoadFile("teamssashido.json");
                    break;
                default:
                    // A name with no dot gets ".json" appended, so "prices" loads prices.json
                    // while "prices.txt" is used unchanged.
                    if (!resourceName.Contains("."))
                    {
                        resourceName = resourceName + ".json";
                    }
                    retVal = LoadFile(resourceName);
                    break;
            }

            return retVal;
        }

        public string LoadFile(string resourceName)
        {
            // The cast assumes the Forms context is MainActivity; a failing cast throws here,
            // before the try, so it is not caught.
            var context = (MainActivity)Xamarin.Forms.Forms.Context;
            string JsonData = "";
            var assets = context.Assets;

            try
            {
                using (StreamReader sr = new StreamReader(assets.Open(resourceName)))
                {
                    JsonData = sr.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Personalstock - resource " + resourceName + " error: " + ex.ToString());
            }

            return JsonData;
        }

    }
}
