/*
 * Holds a race as a list of stages, a selected index and two flags. The whole race is stored as
 * one encrypted JSON file in the root directory, named from the fixed raceName. LoadRace reads
 * that file and falls back to a new race on any failure. It always leaves at least one stage and
 * copies NotRegularity into AppSettings, while SaveRace writes the file the other way. The stage
 * add, delete and duplicate methods edit Stages in place and leave saving and reselection to the
 * caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Rabbit2.Services.Helpers;

namespace Rabbit2.Services.Models
{
    public class Race<T> : MyNotifyPropertyChanged where T : SubStageExtended
    {
        public bool RbkWithPng { get; set; }
        /// <summary>
        /// On load this flag is copied into AppSettings.ShowCompassInsteadOfSubStage and
        /// ShowCronoInsteadOfTimeToIdeal.
        /// </summary>
        public bool NotRegularity { get; set; }

        private ObservableCollection<Stage<T>> _Stages;
        public ObservableCollection<Stage<T>> Stages
        {
            get { return _Stages; }
            set { SetField(ref _Stages, value); }
        }

        private int _SelectedStageIndex;
        public int SelectedStageIndex
        {
            get { return _SelectedStageIndex; }
            set { SetField(ref _SelectedStageIndex, value); }
        }

        /// <summary>
        /// Save, load, export and import all resolve the same file from this name, so only one race
        /// is stored at a time.
        /// </summary>
        private const string raceName = "default";

        public Race()
        {
            Stages = new ObservableCollection<Stage<T>>();
        }

        public void SaveRace()
        {
            var fileName = CrossSystemIO.ConvertToFileName(raceName) + ".txt";
            var fullPath = CrossSystemIO.Instance.PathCombineWithRootDir(fileName);

            var settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto
            };

            string raceJsonString = JsonConvert.SerializeObject(this, settings);
            string encString = EncDecService.Instance.Encrypt(raceJsonString);
            CrossSystemIO.Instance.FileWriteAllText(fullPath, encString);
        }

        public static Race<T> LoadRace()
        {
            var fileName = CrossSystemIO.ConvertToFileName(raceName) + ".txt";
            var fullPath = CrossSystemIO.Instance.PathCombineWithRootDir(fileName);

            var race = new Race<T>();
            if (CrossSystemIO.Instance.FileExists(fullPath))
            {
                var encString = CrossSystemIO.Instance.FileReadAllText(fullPath);
                // Any decrypt or parse exception is swallowed, which leaves the empty race created
                // above; a null deserialization result is ignored the same way.
                try
                {
                    var decString = EncDecService.Instance.Decrypt(encString);

                    var settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None
                    };
                    var loadedRace = JsonConvert.DeserializeObject<Race<T>>(decString, settings);
                    if (loadedRace != null)
                        race = loadedRace;
                }
                catch
                {
                }
            }

            // A missing, unreadable or empty file still yields one stage named 01 starting today,
            // so callers can rely on Stages[0] existing.
            if (race.Stages.Count == 0)
            {
                race.Stages.Add(new Stage<T>()
                {
                    Name = "01",
                    StartTime = DateTime.Today,
                    CopyTime = false,
                    SubStages = new SubStages<T>()
                });
            }
            else
            {
                foreach (var stage in race.Stages)
                {
                    // The JsonIgnore properties of SubStageExtended are not in the file, so each
                    // stage's SubStages.CalculateExtendedData runs once the data is loaded.
                    stage.SubStages.CalculateExtendedData();

                    foreach (var reference in stage.References)
                    {
                        // References saved with Radio 0 take the current
                        // AppSettings.AutoAdjustByGpsRatio, so the default follows the setting at
                        // load time.
                        if (reference.Radio == 0)
                            reference.Radio = AppSettings.AutoAdjustByGpsRatio;
                    }
                }
            }

            AppSettings.ShowCompassInsteadOfSubStage = race.NotRegularity;
            AppSettings.ShowCronoInsteadOfTimeToIdeal = race.NotRegularity;

            return race;
        }

        /// <summary>
        /// Picks the first free two-digit name starting at Count + 1. With stages 01 and 03, Count
        /// + 1 gives 03, which is taken, so the new stage is named 04.
        /// </summary>
        public void AddNewStage()
        {
            var newIndex = Stages.Count + 1;
            string newName = newIndex.ToString("00");
            while (Stages.Any(s => s.Name == newName))
            {
                newIndex++;
                newName = newIndex.ToString("00");
            }

            Stages.Add(new Stage<T>()
            {
                Name = newName,
                StartTime = DateTime.Today,
                CopyTime = false,
                SubStages = new SubStages<T>()
            });
        }

        /// <summary>
        /// Removes the selected stage without changing SelectedStageIndex;
        /// StagesGridViewModel.DeleteStage reselects index 0 afterwards and adds a stage if none is
        /// left.
        /// </summary>
        public void DeleteStage()
        {
            Stages.RemoveAt(SelectedStageIndex);
        }

        /// <summary>
        /// Appends a copy of the selected stage with a -n suffix: duplicating 02 gives 02-1, or
        /// 02-2 if 02-1 already exists. The copy starts today, not at the source's StartTime.
        /// </summary>
        public void DuplicateStage()
        {
            var name = Stages[SelectedStageIndex].Name;
            int count = 1;
            string newName = name + "-" + count.ToString();
            while (Stages.Any(s => s.Name == newName))
            {
                count++;
                newName = name + "-" + count.ToString();
            }

            Stages.Add(new Stage<T>()
            {
                Name = newName,
                StartTime = DateTime.Today,
                CopyTime = false,
                SubStages = new SubStages<T>()
            });

            // Each row is cloned by a JSON round trip, so the new stage shares no objects with the
            // source; JsonIgnore properties such as Number and TimeIni are not carried over.
            foreach (var subStage in Stages[SelectedStageIndex].SubStages)
            {
                var objClone = JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(subStage));
                Stages[Stages.Count - 1].SubStages.Add(objClone);
            }

            foreach (var reference in Stages[SelectedStageIndex].References)
            {
                var objClone = JsonConvert.DeserializeObject<Reference>(JsonConvert.SerializeObject(reference));
                Stages[Stages.Count - 1].References.Add(objClone);
            }

            Stages[Stages.Count - 1].SubStages.CalculateExtendedData();
        }

        /// <summary>
        /// Copies the saved race file to the public directory under expFileName, deleting any file
        /// already there, and returns the destination path; returns null if no race has been saved.
        /// </summary>
        public string SaveFileToExport(string expFileName)
        {
            var fileName = CrossSystemIO.ConvertToFileName(raceName) + ".txt";
            var fullPath = CrossSystemIO.Instance.PathCombineWithRootDir(fileName);
            if (CrossSystemIO.Instance.FileExists(fullPath))
            {
                var fullPathToExport = CrossSystemIO.Instance.PathCombineWithPublicDir(expFileName);
                if (CrossSystemIO.Instance.FileExists(fullPathToExport))
                {
                    CrossSystemIO.Instance.FileDelete(fullPathToExport);
                }
                CrossSystemIO.Instance.CopyFile(fullPath, fullPathToExport);
                return fullPathToExport;
            }
            return null;
        }

        /// <summary>
        /// Writes the bytes over the race file as they are; the race in memory stays unchanged
        /// until LoadRace reads the file back and decrypts it as text.
        /// </summary>
        public void ImportRbeFile(byte[] content)
        {
            var fileName = CrossSystemIO.ConvertToFileName(raceName) + ".txt";
            var fullPath = CrossSystemIO.Instance.PathCombineWithRootDir(fileName);
            CrossSystemIO.Instance.FileWriteAllBytes(fullPath, content);
        }
    }
}
