using System;
using System.Linq;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Rabbit2.Services.OdoTrips;
using Rabbit2.Services.StageNavigation;

namespace Rabbit2.Services
{
    /// <summary>
    /// Navigates the saved race's selected stage over trip 1 of OdoTripsServices, the trip the
    /// selected odometer feeds, and keeps RegularityData up to date for the displays.
    /// </summary>
    public class StageNavigationService
    {
        public static StageNavigationService Instance;

        public StageNavigator StageNavigator { get; private set; }
        public RegularityData RegularityData { get; private set; }
        public OdoTrip OdoTrip { get; private set; }

        public StageNavigationService()
        {
            StageNavigationService.Instance = this;

            // Without the trips service (nothing feeds it then) the navigator gets a trip of its
            // own.
            this.OdoTrip = OdoTripsServices.Instance != null ? OdoTripsServices.Instance.OdoTrip1 : new OdoTrip();
            this.RegularityData = new RegularityData();
            this.StageNavigator = new StageNavigator(this.OdoTrip);
            this.StageNavigator.Race = Race<SubStageEditorModel>.LoadRace();
            this.LoadSelectedStage();
            // From here on the chime follows the navigator into each sub-stage it enters.
            this.StageNavigator.SubStageChanged += StageNavigator_SubStageChanged;
        }

        private void StageNavigator_SubStageChanged(SubStageExtended newSubStage)
        {
            SoundService.Instance?.BeepChangeSubStage();
        }

        /// <summary>
        /// Navigates the race's selected stage from its first sub-stage; the odometer walk moves
        /// on from there.
        /// </summary>
        public void LoadSelectedStage()
        {
            var race = this.StageNavigator.Race;
            this.StageNavigator.Stage = race.Stages[race.SelectedStageIndex];
            this.StageNavigator.SubStageActual = this.StageNavigator.Stage.SubStages.FirstOrDefault();
            this.StageNavigator.InvokeSubStageChanged();
        }

        /// <summary>
        /// Called every 100 ms. As a pilot client the values come from the link instead, so
        /// nothing is computed here.
        /// </summary>
        public void UpdateChronometer()
        {
            // The countdown speaks the seconds left to its time of day, as pilot too, and ends
            // there (with no countdown set this clears nothing).
            var countdownLeft = AppSettings.TimeCountdown - DateTimeService.Now.TimeOfDay.TotalSeconds;
            if (countdownLeft > 0)
                SoundService.Instance?.AlertTimeCountdown((decimal)countdownLeft.Value);
            else
                AppSettings.TimeCountdown = null;

            if (AppSettings.IsConnectedAsPilot)
                return;

            try
            {
                var nav = this.StageNavigator;
                var reg = this.RegularityData;

                reg.Chronometer = nav.Chronometer();

                // The sub-stage is walked to the odometer first, so the time to ideal is taken
                // against the sub-stage the trip is in.
                nav.CalcTrechoAtual();
                nav.CalcIdeal(out decimal? timeToIdeal, out TimeSpan? timeToNextSubStage);
                reg.TimeToIdeal = timeToIdeal ?? 0;
                // The sound alerts follow the same tick: late asks to go faster, early slower.
                if (timeToIdeal != null)
                    SoundService.Instance?.AlertDelayedOrAdvanced(timeToIdeal.Value);
                SoundService.Instance?.SoundKmRevertedOrPausedWarning();
                reg.SubStageText = nav.GetSubStageActualText();

                nav.GetActualReference(out Reference actualRef, out Reference nextRef);
                reg.ActualReference = actualRef;
                reg.NextReference = nextRef;
                reg.KmRegressiveSubStage = nav.KmRegressiveSubStage;
                reg.KmRegressiveReference = nav.KmRegressiveReference;

                // Writes RegularityData.TablaTime itself.
                nav.CalcTablaTimes();
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }
        }
    }
}
