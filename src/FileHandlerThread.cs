using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using dranetix.Services;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

namespace dranetix
{
    /// <summary>
    /// Thread responsible for handling files provided in the files input folder.
    /// </summary>
    public class FileHandlerThread : ApplicationThread
    {
        private string moveTo;
        /// <summary>
        /// This limit is used both for the loop's error budget and for read attempts per file.
        /// </summary>
        private int maxRetryCount = 3;
        private int retryInterval = 4000;
       
        public FileHandlerThread(QuasalinAPIClient apiClient)
        {
            this.apiClient = apiClient;
            this.activityMenu = MenuAccessor.ActivityMenu;
        }

        protected override void Work()
        {

            thread.Name = "File Handler Thread";
            if (settings.debugMode)
            {
                activityMenu.AddToActivityLog($"Thread {thread.Name} has started. File path: {settings.inputPath}, active: {active}");
            }

            int retryCount = 0;

            while (active)
            {
                try
                {
                    // An empty folder is skipped without listing files, and a missing folder
                    // throws DirectoryNotFoundException here.
                    if (Directory.EnumerateFileSystemEntries(settings.inputPath).Any())
                    {
                        string path = settings.inputPath;

                        // Only .xml and .json are picked up, and XML files go first in each pass;
                        // other files are never moved.
                        var files = Directory.GetFiles(path, "*.xml");
                        ProcessFiles(files);

                        var jsonFiles = Directory.GetFiles(path, "*.json");
                        ProcessFiles(jsonFiles);

                        // A successful scan resets the count, so four failures in a row stop the
                        // thread.
                        retryCount = 0;
                    }

                    
                    Thread.Sleep(500);
                }
                catch (DirectoryNotFoundException)
                {
                    
                    activityMenu.AddToActivityLog("Unable to locate input folder: " + settings.inputPath);
                    retryCount++;
                    Thread.Sleep(retryInterval);
                }
                catch (Exception ex)
                {
                    activityMenu.AddToActivityLog("Error occureed when accessing file: " + ex.Message);
                    retryCount++;
                    Thread.Sleep(retryInterval);
                }

                // Example: starting from 0, failures take the count to 1, 2, 3 and then 4; at 4 it
                // exceeds 3 and the loop stops. Each failure waits 4 s.
                if (retryCount > maxRetryCount)
                {
                    active = false;
                    activityMenu.AddToActivityLog("File transfer halted, due to exhausted retries");
                }
            }
        }

        /// <summary>
        /// Processes each file in the file array.
        /// Successfully processed files are moved to the success folder, all others to the fail folder.
        /// </summary>
        /// <param name="files"></param>
        private void ProcessFiles(string[] files)
        {
            foreach (var file in files)
            {
                if (ProcessFile(file))
                {
                    // moveTo is a field shared across iterations and is reassigned before every
                    // move.
                    moveTo = settings.successPath;
                }
                else
                {
                    moveTo = settings.failPath;
                }

                // Every file is moved out, whatever the result, so it is never processed twice.
                moveToFolder(file, moveTo);
            }
        }

        private void moveToFolder(string file, string moveTo)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    // File.Move throws IOException when the destination exists, which leads to the
                    // renamed retry.
                    File.Move(file, moveTo + "\\" + Path.GetFileName(file));
                }
                else
                {
                    File.Move(file, moveTo + "/" + Path.GetFileName(file));
                }
               
            }
            catch (IOException)
            {
                try
                {
                    //Try renaming the file and move the file to prevent conflicts
                    var newFileName = Path.GetFileName(file).Split('.')[0] + "-" + Guid.NewGuid().ToString() + Path.GetExtension(file);

                    if (OperatingSystem.IsWindows())
                    {
                        File.Move(file, moveTo + "\\" + newFileName);
                    }
                    else
                    {
                        File.Move(file, moveTo + "/" + newFileName);
                    }
                }
                catch (Exception ex2)
                {

                    activityMenu.AddToActivityLog("Unable to move file to specified folder " + moveTo + ". Error: " + ex2.Message);
                    // A failed move stops the whole thread, since the file would otherwise be
                    // picked up again on the next pass.
                    active = false;
                }
               
            }
            catch (Exception ex)
            {
                activityMenu.AddToActivityLog("Error occureed when attempting to move file: " + ex.Message);
                active = false;
            }
        }

            /// <summary>
            /// Processes a file by converting it to a JObject, making the API request and extracted the API response into a JObject,
            /// which is then converted to a XML/JSON file and saved to the specified output folder defined in the settings file.
            /// Returns a boolean value depending on whether the API request was successful. 
            /// </summary>
            /// <param name="file"></param>
            /// <returns></returns>
        private bool ProcessFile(string file)
        {
            bool fileSuccessful = false;
            try
            {
              

                var requestJson = GetRequestJsonFromFile(file);
                if (requestJson == null)
                {
                    // A null result means every read attempt failed; the exception is caught below
                    // and counts as failure.
                    throw new Exception("Retries for reading file exhausted");
                }

                // This overwrites any response_format in the file, so the settings value always
                // wins.
                requestJson["response_format"] = settings.responseFormat;
                var response = GetAPIResponse(requestJson);

                string fileName = Path.GetFileNameWithoutExtension(file);


                // The cast throws if success is missing; the catch then reports the file as failed
                // and writes no response.
                fileSuccessful = (bool)response["success"];

                if (!fileSuccessful && response["error"] != null)
                {
                    activityMenu.AddToActivityLog(fileName + ": " + response["error"]?.ToString());
                }

                // A response file is written for failed calls too; its own result is ignored.
                CreateResponse(response, file, fileName);

            }
            catch (Exception ex)
            {
                activityMenu.AddToActivityLog("Unable to process following file " + file + " with error: " + ex.Message);
            }
           

            return fileSuccessful;
        }

        /// <summary>
        /// Converts the file content to a JObject depending on the file format, which can either be xml or json.
        /// If it is XML, it deserializes the resulting XmlNode to a JObject. 
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private JObject GetRequestJsonFromFile(string file)
        {
            int retryCount = 0;

            // Up to 3 attempts 4 s apart, so a locked file can stall this thread for about 12 s.
            while (retryCount < maxRetryCount)
            {
                try
                {
                    JObject requestJson = null;
                    if (Path.GetExtension(file) == ".xml")
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.Load(file);
                        requestJson = JObject.Parse(JsonConvert.SerializeXmlNode(doc));
                        // XML requests must have a root element named request; its children become
                        // the JSON request.
                        requestJson = (JObject)requestJson["request"];
                    }
                    else
                    {
                        requestJson = JObject.Parse(File.ReadAllText(file, Encoding.UTF8));
                    }

                    return requestJson;
                }
                catch (Exception ex)
                {
                    retryCount++;
                    activityMenu.AddToActivityLog("Unable to read from file " + file + " with error: " + ex.Message);
                    Thread.Sleep(retryInterval);
                }
            }

            return null;
        }

        /// <summary>
        /// Handles the diffent HTTP request based on the method inserted in the file.
        /// </summary>
        /// <param name="requestJson"></param>
        /// <returns></returns>
        private JObject GetAPIResponse(JObject requestJson)
        {
            JObject response = null;

            // The match is case-sensitive, so "get" falls to the default branch.
            switch ((string)requestJson["method"])
            {
                case "GET":
                    var queryString = GenerateQueryString(requestJson);
                    response = apiClient.GenericGet(queryString);
                    break;

                case "PUT":
                    response = apiClient.GenericPut(requestJson);
                    break;

                case "POST":
                    response = apiClient.GenericPost(requestJson);
                    break;

                case "DELETE":
                    var queryStringDelete = GenerateQueryString(requestJson);
                    response = apiClient.GenericDelete(queryStringDelete);
                    break;
                default:
                    activityMenu.AddToActivityLog("HTTP Method defined in file is out of scope: GET, PUT, POST, DELETE");
                    // A missing or unknown method gives a response that marks the file failed.
                    response = new JObject() { ["success"] = false };
                    return response;
            }

            return response;
        }

        /// <summary>
        /// Generates a query string from the requestJson
        /// </summary>
        /// <param name="requestJson"></param>
        /// <returns></returns>
        private string GenerateQueryString(JObject requestJson)
        {
            string queryString = "";

            // Every property is included, method and response_format too, and values are
            // URL-encoded.
            var properties = requestJson.Properties().ToArray();
            for (int i = 0; i < properties.Length; i++)
            {
                var property = properties[i];
                // Example: {method:"GET", id:5} gives "method=GET&id=5".
                queryString += property.Name + "=" + Uri.EscapeDataString(property.Value?.ToString() ?? "");

                // No & is added after the last pair, and an object with no properties gives "".
                if (i < properties.Length - 1)
                {
                    queryString += "&";
                }
            }

            return queryString;
        }


        /// <summary>
        /// Converts the JObject API response to a string and saves it as textfile.
        /// </summary>
        /// <param name="response"></param>
        /// <param name="file"></param>
        /// <param name="fileName"></param>
        private bool CreateResponse(JObject response, string file, string fileName)
        {
            try
            {
                string path = null;

                if (OperatingSystem.IsWindows())
                {
                    path = settings.outputPath + "\\" + fileName;
                }
                else
                {
                    path = settings.outputPath + "/" + fileName;
                }

                if (settings.responseFormat == "xml")
                {
                    // The response is wrapped so that the XML has the single root element that
                    // DeserializeXmlNode requires.
                    JObject obj = new JObject() { ["response"] = response };
                    XmlDocument doc = JsonConvert.DeserializeXmlNode(obj.ToString());

                    // An existing output is never overwritten; a GUID suffix keeps both.
                    if (!File.Exists(path + ".xml"))
                    {
                        doc.Save(path + ".xml");
                    }
                    else
                    {
                        doc.Save(path + "-" + Guid.NewGuid().ToString() + ".xml");
                    }

                }
                else
                {
                    if (!File.Exists(path + ".json"))
                    {
                        File.WriteAllText(path + ".json", response.ToString());
                    }
                    else
                    {
                        File.WriteAllText(path + "-" + Guid.NewGuid().ToString() + ".json", response.ToString());                       
                    }
                }

                return true;

            }
            catch (Exception ex)
            {
                activityMenu.AddToActivityLog("Unable to create response file. Error: " + ex.Message);
                return false;
            }
        }
    }
}
