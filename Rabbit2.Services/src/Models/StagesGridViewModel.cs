/*
 * Ties the race editor to one selected stage: it loads the race on construction and exposes the
 * selected Stage and its SubStages. Every stage add, delete or duplicate saves the whole race.
 * SelectStage must run before any sub-stage method, since those all work on the SubStages it sets.
 * Sub-stage inserts and removals keep row numbers, and each row's starting km, chained to the row
 * before.
 */
using System;
using System.Linq;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using System.Threading.Tasks;

namespace Rabbit2.Services.Models
{
    public class StagesGridViewModel : MyNotifyPropertyChanged
    {
        private Race<SubStageEditorModel> race;
        public Race<SubStageEditorModel> Race
        {
            get { return race; }
            set { SetField(ref race, value); }
        }

        private Stage<SubStageEditorModel> stage;

        public Stage<SubStageEditorModel> Stage
        {
            get { return stage; }
            set { SetField(ref stage, value); }
        }

        private SubStages<SubStageEditorModel> subStages;

        public SubStages<SubStageEditorModel> SubStages
        {
            get { return subStages; }
            set { SetField(ref subStages, value); }
        }

        public StagesGridViewModel()
        {
            LoadRace();
        }

        public void LoadRace()
        {
            // Assigns the field directly, so no change notification for Race is raised.
            race = Race<SubStageEditorModel>.LoadRace();
            SelectStage(race.SelectedStageIndex);
        }

        public void Save()
        {
            race.SaveRace();
        }

        public void SaveAsync()
        {
            // Starts the save on the thread pool and returns at once; the task is not awaited, so
            // the caller never sees its completion or exceptions.
            Task.Run(() => race.SaveRace());
        }

        public void AddNewStage()
        {
            race.AddNewStage();
            SelectStage(race.Stages.Count - 1);
            Save();
        }

        public void DeleteStage()
        {
            race.DeleteStage();
            // Keeps at least one stage so that SelectStage(0) has a target.
            if (race.Stages.Count == 0)
                race.AddNewStage();
            SelectStage(0);
            Save();
        }

        public void DuplicateStage()
        {
            race.DuplicateStage();
            SelectStage(race.Stages.Count - 1);
            Save();
        }

        public void SelectStage(int index)
        {
            race.SelectedStageIndex = index;
            Stage = race.Stages[race.SelectedStageIndex];
            SubStages = Stage.SubStages;

            // A selected stage always shows at least one sub-stage row.
            if (SubStages.Count == 0)
                AddNewSubStage();
        }

        /// <summary>
        /// Inserting at index 2 of three rows first numbers the existing rows 1 to 3. It then
        /// inserts a row numbered 3 whose KmIni and TimeIni copy row 2's KmFin and TimeFin. An
        /// index past Count skips that copy, and the insert's exception is rethrown with both
        /// counts in the message.
        /// </summary>
        public SubStageEditorModel InsertSubStageAt(int index)
        {
            var lastRow = index == SubStages.Count;
            for (int i = 0; i < SubStages.Count; i++)
                SubStages[i].Number = i + 1;

            var newRow = new SubStageEditorModel();
            newRow.Type = SubStageType.Speed;
            newRow.Number = index + 1;
            // Only a row appended at the end is flagged to focus its final-km field.
            newRow.TxtKmFinFocus = lastRow;

            if (index == 0)
            {
                newRow.KmIni = 0;
                newRow.TimeIni = TimeSpan.Zero;
            }
            else if (index <= SubStages.Count)
            {
                newRow.KmIni = SubStages[index - 1].KmFin;
                newRow.TimeIni = SubStages[index - 1].TimeFin;
            }

            try
            {
                SubStages.Insert(index, newRow);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new ArgumentOutOfRangeException(string.Format("SubStages.Count:{0} index:{1}", SubStages.Count, index), ex);
            }

            return newRow;
        }


        public SubStageEditorModel AddNewSubStage()
        {
            return InsertSubStageAt(SubStages.Count);
        }

        public void RemoveSubStageAt(int index)
        {
            try
            {
                if (index >= 0 && index < SubStages.Count)
                {
                    SubStages.RemoveAt(index);

                    for (int i = 0; i < SubStages.Count; i++)
                        SubStages[i].Number = i + 1;

                    // The row that moved into the removed slot takes KmIni from its new
                    // predecessor's KmFin, or 0 if it is now first. Removing the middle of rows
                    // ending at km 10, 20 and 30 gives the last row KmIni 10. An out-of-range
                    // index changes nothing.
                    if (index >= 0 && index < SubStages.Count)
                    {
                        if (index == 0)
                            SubStages[index].KmIni = 0;
                        else
                            SubStages[index].KmIni = SubStages[index - 1].KmFin;
                    }

                }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new ArgumentOutOfRangeException(string.Format("SubStages.Count:{0} index:{1}", SubStages.Count, index), ex);
            }
        }
    }
}
