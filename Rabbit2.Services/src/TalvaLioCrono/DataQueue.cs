using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using TalvaLio.Common;
using TalvaLio.Common.Models;

namespace Rabbit2.Services.TalvaLioCrono
{
    /// <summary>
    /// Records waiting to be sent to TalvaLio Crono, one file per record in the TalvaLioQueue
    /// folder of the app's data folder, so the queue survives a restart. The file name is the
    /// record time, so the oldest records are sent first.
    /// </summary>
    public class DataQueue
    {
        private const int BatchSize = 60;
        private static readonly object locker = new object();
        private readonly string folder;

        public int QueueSize { get; private set; }

        public DataQueue()
        {
            this.folder = CrossSystemIO.Instance.PathCombineWithRootDir("TalvaLioQueue");
            if (!CrossSystemIO.Instance.DirectoryExists(this.folder))
                CrossSystemIO.Instance.DirectoryCreate(this.folder);
        }

        public void Add(string data, DateTime dateTime)
        {
            try
            {
                lock (locker)
                {
                    CrossSystemIO.Instance.FileWriteAllText(Path.Combine(this.folder, dateTime.ToString("yyyyMMddHHmmssff", CultureInfo.InvariantCulture) + ".txt"), data);
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(new Exception("DataQueue_Add ERROR!", ex));
            }
        }

        public void UpdateQueueSize()
        {
            lock (locker)
            {
                this.QueueSize = CrossSystemIO.Instance.GetFiles(this.folder, "*.txt").Length;
            }
        }

        /// <summary>
        /// POST {ApiBackUrl}/data?deviceId={TalvaLioDeviceId} with the oldest records (up to 60),
        /// one a line, as text/plain. The records are deleted only on a 200 answer, whose body is a
        /// JSON list of Message: a CpList message carries the checkpoints (a JSON list of Pc) that
        /// replace those in CronoDb. 405 means the device is not registered.
        /// </summary>
        public SendDataFilesResponse SendData2Web()
        {
            var response = new SendDataFilesResponse();
            try
            {
                string[] files;
                var lines = new List<string>();
                lock (locker)
                {
                    files = CrossSystemIO.Instance.GetFiles(this.folder, "*.txt").OrderBy(f => f).Take(BatchSize).ToArray();
                    foreach (var file in files)
                        lines.Add(CrossSystemIO.Instance.FileReadAllText(file));
                }

                if (files.Length == 0)
                {
                    response.StatusCode = HttpStatusCode.OK;
                    response.Response = "";
                    return response;
                }

                var url = AppSettings.ApiBackUrl.TrimEnd('/') + "/data?deviceId=" + Uri.EscapeDataString(AppSettings.TalvaLioDeviceId);
                var answer = Web.Client.PostAsync(url, new StringContent(string.Join("\n", lines), Encoding.UTF8, "text/plain")).Result;
                response.StatusCode = answer.StatusCode;
                response.Response = answer.Content.ReadAsStringAsync().Result;

                if (answer.StatusCode == HttpStatusCode.OK)
                {
                    lock (locker)
                    {
                        foreach (var file in files)
                            CrossSystemIO.Instance.FileDelete(file);
                    }
                    this.UpdateQueueSize();

                    var messages = JsonConvert.DeserializeObject<List<Message>>(response.Response);
                    if (messages != null)
                    {
                        foreach (var message in messages.Where(m => m.MessageType == MessageTypes.CpList))
                        {
                            TalvaLioCronoService.CronoDb.DeletePcs().Wait();
                            TalvaLioCronoService.CronoDb.AddPcsAsync(JsonConvert.DeserializeObject<List<Pc>>(message.Body)).Wait();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                response.Response = ex.GetBaseException().Message;
                ErrorLogger.TrackError(new Exception("DataQueue_SendData2Web ERROR!", ex));
            }
            return response;
        }
    }
}
