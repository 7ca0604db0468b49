/*
 * Loads an encrypted roadbook package into the current race and also supplies a simple repeating
 * timer. Open runs a fixed sequence: ResetRbkFolder empties the rbk folder and clears the lock
 * settings, Extract decrypts the package and unzips it there, LoadEtapa decrypts and parses
 * roadbook.xml and then deletes it, and DecAllPngWebp runs over the folder. The parsed data
 * becomes a single stage of sub-stages and references that replaces all existing stages, is saved,
 * and is reloaded through StageNavigationService.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Rabbit2.Services.Db;
using Rabbit2.Services.Models;
using RoadbookUnifiedModel.ptBR;
using Xamarin.Forms;

namespace Rabbit2.Services.Helpers
{
    public class Timer
    {
        /// <summary>
        /// Runs on a background task: it waits once, then calls callback and waits again for as
        /// long as callback returns true. With a one-second wait and a callback returning true,
        /// true, false, the calls come at about 1, 2 and 3 seconds and then stop. The task is not
        /// returned, so an exception is logged here and the caller never sees the rethrow.
        /// </summary>
        public static void StartTimer(TimeSpan wait, Func<bool> callback)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    System.Threading.Tasks.Task.Delay(wait).Wait();
                    while (callback())
                    {
                        System.Threading.Tasks.Task.Delay(wait).Wait();
                    }
                }
                catch (Exception ex)
                {
                    ErrorLogger.TrackError(ex);
                    throw ex;
                }
            });
        }
    }

    public class RoadBook
    {
        /// <summary>
        /// Lock settings are set only after the package has been parsed, so a failure part-way
        /// leaves them null from ResetRbkFolder.
        /// </summary>
        public static void Open(string filename, byte[] data)
        {
            //preenche rbk
            string rbkFolder = ResetRbkFolder();
            Extract(data, rbkFolder);
            var etapa = LoadEtapa(rbkFolder);
            EncDecService.Instance.DecAllPngWebp(rbkFolder);

            //preenche lock
            AppSettings.RoadBookLockDateIni = etapa.DateIni;
            AppSettings.RoadBookLockDateFin = etapa.DateFin;
            AppSettings.RoadBookPassword = etapa.Senha;

            //preenche substages
            var racestage = new Stage<SubStageEditorModel>();
            racestage.Name = "01";
            racestage.StartTime = DateTime.Today;
            foreach (RoadbookUnifiedModel.ptBR.Trecho f in etapa.Trechos)
            {
                var substage = new SubStageEditorModel();
                substage.Type = GetSubStageType(f.Tipo);
                substage.Number = f.Numero;
                substage.KmIni = f.KmInicial;
                substage.KmFin = f.KmFinal;
                substage.Speed = f.Velocidade;
                substage.Duration = f.Duracao;
                // Speed sub-stages derive duration from speed, and Link and Neutral sub-stages
                // derive speed from duration.
                if (substage.Type == SubStageType.Speed)
                {
                    substage.CalcDuration();
                }
                else
                {
                    substage.CalcSpeed();
                }
                racestage.SubStages.Add(substage);
            }
            racestage.SubStages.CalculateExtendedData();

            //preenche refs
            foreach (Referencia f in etapa.Referencias)
            {
                var reference = new Reference();
                reference.Number = f.Numero;
                reference.SubStageNumber = f.NumeroTrecho;
                reference.Km = f.Km;
                reference.Parcial = f.Parcial;
                reference.Exac = f.Afer;
                reference.Zero = f.Zerar;
                // A decimal count of zero defaults to 3, and a radius of zero falls back to
                // AppSettings.AutoAdjustByGpsRatio.
                reference.Decimals = (f.CasasDecimais == 0 ? 3 : f.CasasDecimais);
                reference.RefXXX = f.RefXXX;
                reference.Latitude = f.Latitude;
                reference.Longitude = f.Longitude;
                reference.Accuracy = f.Accuracy;
                reference.Bearing = f.Bearing;
                reference.AutoAdjustByGpsPosition = f.AutoAdjustByGpsPosition;
                reference.Radio = f.Radio == 0 ? AppSettings.AutoAdjustByGpsRatio : f.Radio;
                racestage.References.Add(reference);
            }
            // Normalizes the Exac flags: if none is set, references with 3 decimals get it, and if
            // every reference then has it, all are cleared. Decimals 3, 3, 2 with no flags give
            // true, true, false, while 3, 3, 3 become all true and then all false.
            if (racestage.References.Where(x => x.Exac).Count() == 0)
            {
                foreach (Reference item in racestage.References)
                {
                    item.Exac = item.Decimals == 3;
                }
            }
            if (racestage.References.Count == racestage.References.Where(x => x.Exac).Count())
            {
                foreach (Reference item in racestage.References)
                {
                    item.Exac = false;
                }
            }


            //apaga roadbook anterior e grava novo rbk
            var race = StageNavigationService.Instance.StageNavigator.Race;
            race.RbkWithPng = etapa.RbkWithPng;
            race.NotRegularity = etapa.NotRegularity;

            // All three display settings follow NotRegularity, so a non-regularity roadbook turns
            // every one of them on.
            AppSettings.ShowCompassInsteadOfSubStage = race.NotRegularity;
            AppSettings.ShowCronoInsteadOfTimeToIdeal = race.NotRegularity;
            AppSettings.ShowRoadbookForRaid = race.NotRegularity;

            // Previous stages are discarded, then the new stage is selected, saved and loaded into
            // the navigator.
            race.Stages.Clear();
            race.Stages.Add(racestage);
            race.SelectedStageIndex = 0;
            race.SaveRace();
            StageNavigationService.Instance.LoadSelectedStage();

            //força refresh do image
            FFImageLoading.ImageService.Instance.InvalidateCacheAsync(FFImageLoading.Cache.CacheType.All);
        }

        static SubStageType GetSubStageType(Tipos tipo)
        {
            // Deslocamento maps to Link and Neutro to Neutral, while Velocidade and any other
            // value fall back to Speed.
            var result = SubStageType.Speed;

            if (tipo == Tipos.Deslocamento)
            {
                result = SubStageType.Link;
            }
            else if (tipo == Tipos.Neutro)
            {
                result = SubStageType.Neutral;
            }

            return result;
        }

        static RoadbookUnifiedModel.ptBR.Etapa LoadEtapa(string rbkFolder)
        {
            RoadbookUnifiedModel.ptBR.Etapa etapa = new RoadbookUnifiedModel.ptBR.Etapa();
            // The whole file is read into memory before decryption, and roadbook.xml is deleted
            // only after a successful parse, so it stays in the folder if decryption or parsing
            // throws.
            using (var data = CrossSystemIO.Instance.FileOpen(Path.Combine(rbkFolder, "roadbook.xml")))
            using (var ms = new MemoryStream())
            {
                data.CopyTo(ms);
                byte[] encrypted = ms.ToArray();
                byte[] clearText = EncDecService.Instance.Decrypt(encrypted);
                etapa.LoadXml(clearText);
            }
            CrossSystemIO.Instance.FileDelete(Path.Combine(rbkFolder, "roadbook.xml"));
            return etapa;
        }

        public static string ResetRbkFolder()
        {
            // Deletes and recreates rbk under the root directory, then clears the three lock
            // settings that Open refills from the parsed package.
            String newDir = CrossSystemIO.Instance.PathCombineWithRootDir("rbk");
            if (CrossSystemIO.Instance.DirectoryExists(newDir))
            {
                CrossSystemIO.Instance.DirectoryDelete(newDir);
            }
            CrossSystemIO.Instance.DirectoryCreate(newDir);

            AppSettings.RoadBookLockDateIni = null;
            AppSettings.RoadBookLockDateFin = null;
            AppSettings.RoadBookPassword = null;

            return newDir;
        }

        static void Extract(byte[] data, string rbkFolder)
        {
            // The whole package is decrypted in memory before the zip is read. Entries are written
            // by Name only, so folders inside the archive are flattened and same-named entries
            // overwrite earlier ones.
            using (var zip = new MemoryStream(EncDecService.Instance.Decrypt(data)))
            using (var fileZip = new ZipArchive(zip))
            {
                foreach (var entry in fileZip.Entries)
                {
                    String filePath = Path.Combine(rbkFolder, entry.Name);
                    using (var fileStream = CrossSystemIO.Instance.FileCreate(filePath))
                    using (var entryStream = entry.Open())
                    {
                        entryStream.CopyTo(fileStream);
                    }
                }
            }
        }
    }
}
