/*
 * Tracks a car's progress through a timed regularity stage by comparing the odometer trip
 * (odoTrip.Km and Speed) with the stage's sub-stages. CalcIdeal uses the stage chronometer to pick
 * the sub-stage the schedule says is running, and works out how many seconds the car is ahead of
 * or behind schedule. CalcTrechoAtual moves SubStageActual forward or back when the odometer
 * crosses sub-stage boundaries, zeroing or restoring odometer km where ZeroOnStart asks for it,
 * and then raises SubStageChanged. The remaining methods build display text, roadbook lines and
 * table lines; CalcTablaTimes updates the lines kept from the last GetTablaLines call.
 * GrabarCalcar records the driven track as sub-stages of a stage named with a "C" prefix. Race and
 * Stage must be set before most of these methods are used.
 */
using Rabbit2.Resources;
using Rabbit2.Services.Helpers;
using Rabbit2.Services.Models;
using Rabbit2.Services.OdoTrips;
using Xamarin.Essentials;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Rabbit2.Services.StageNavigation
{
    /// <summary>
    /// Navigates the SubStages during a Stage considering OdoTrip kms.
    /// </summary>
    public class StageNavigator : MyNotifyPropertyChanged
    {
        public Race<SubStageEditorModel> Race;
        public Stage<SubStageEditorModel> Stage;
        /// <summary>
        /// Sub-stage the clock says should be running, set by each CalcIdeal call; null when the
        /// stage has no sub-stages.
        /// </summary>
        public SubStageExtended SubStageIdeal;

        /// <summary>Actual Ideal position in kms</summary>
        public decimal KmIdeal;

        /// <summary>
        /// True once the odometer has passed the KmFin of SubStageActual. It is set by
        /// CalcTrechoAtual and suppresses the speed text and the radar reduction.
        /// </summary>
        public bool InFin;

        /// <summary>
        /// Km left to the end of SubStageActual; it goes negative once the car is past KmFin.
        /// </summary>
        public decimal KmRegressiveSubStage;
        public decimal KmRegressiveReference;
        /// <summary>
        /// Sub-stage the car is in according to the odometer, or according to the clock when
        /// AppSettings.IdealOdometer is set.
        /// </summary>
        public SubStageExtended SubStageActual;

        private readonly OdoTrip odoTrip;
        /// <summary>
        /// List from the last GetTablaLines call; CalcTablaTimes updates these same line objects.
        /// </summary>
        private ObservableCollection<TablaLine> tablaLines;
        /// <summary>
        /// Odometer km at the last recording check in GrabarCalcar; -1 means no check has been made
        /// yet.
        /// </summary>
        private decimal kmLastCheckCalcar = -1;

        public StageNavigator(OdoTrip odoTrip)
        {
            this.odoTrip = odoTrip;
            this.tablaLines = new ObservableCollection<TablaLine>();
        }

        public delegate void ActualSubStageChangedEventHandler(SubStageExtended newSubStage);

        public event ActualSubStageChangedEventHandler SubStageChanged;

        /// <summary>
        /// Returns time elapsed after Stage.StartTime
        /// </summary>
        /// <returns></returns>
        public TimeSpan Chronometer()
        {
            // With no Stage this is the time of day, not elapsed time.
            TimeSpan result = DateTimeService.Now.TimeOfDay;
            if (Stage != null)
            {
                // Negative before the stage start time.
                result = DateTimeService.Now.Subtract(Stage.StartTime);
            }

            return result;
        }

        internal void CalcIdeal(out decimal? timeToIdeal, out TimeSpan? timeToNextSubStage)
        {
            timeToIdeal = null;
            TimeSpan chronoStage = Chronometer();

            // #### IDEAL CALC PARAMETERS
            timeToNextSubStage = TimeSpan.Zero;
            SubStageExtended subStageIdeal = null;
            // The loop finds the first sub-stage whose TimeIni is after the chronometer. The ideal
            // one is the sub-stage before it, with time left until its TimeFin. If the very first
            // one starts later, the stage is not yet under way, so it stays the first one with
            // time left until its start. For example, with starts at 0:00, 5:00 and 12:00 and a
            // chronometer of 6:30, index 2 matches and the ideal is index 1. If none starts later,
            // the loop ends on the last sub-stage and timeToNextSubStage stays zero.
            if (Stage != null && Stage.SubStages != null && Stage.SubStages.Count > 0)
            {
                var subStages = Stage.SubStages;
                for (int i = 0; i < subStages.Count; i++)
                {
                    subStageIdeal = subStages[i];
                    if (subStageIdeal != null && subStageIdeal.TimeIni > chronoStage)
                    {
                        if (i > 0)
                        {
                            subStageIdeal = subStages[i - 1];
                            timeToNextSubStage = subStageIdeal.TimeFin - chronoStage;
                        }
                        else
                        {
                            timeToNextSubStage = subStageIdeal.TimeIni - chronoStage;
                        }

                        break;
                    }
                }
            }
            SubStageIdeal = subStageIdeal;

            if (SubStageIdeal != null)
            {
                // RN 72.1
                KmIdeal = SubStageIdeal.CalcIdealKm(chronoStage);

                // In ideal-odometer mode SubStageActual follows the clock. The event fires only
                // when the sub-stage number changes, and handler exceptions are logged, not
                // propagated.
                if (AppSettings.IdealOdometer)
                {
                    // SubStage by Ideal Odometer
                    if (SubStageActual == null || SubStageActual.Number != SubStageIdeal.Number)
                    {
                        SubStageActual = SubStageIdeal;
                        try
                        {
                            SubStageChanged?.Invoke(SubStageActual);
                        }
                        catch (Exception ex)
                        {
                            ErrorLogger.TrackError(ex);
                        }
                    }
                }

                // Calc Time
                timeToIdeal = CalcTempoAtrasadoOuAdiantado();
            }
            else
            {
                // -1 marks that there is no ideal position.
                KmIdeal = -1;
                if (Stage != null && Stage.StartTime > DateTimeService.Now)
                    timeToNextSubStage = Stage.StartTime - DateTimeService.Now;
            }
        }

        /// <summary>
        /// Returns seconds between now and the moment the schedule puts the car at its current km.
        /// That moment is stage start plus sub-stage TimeIni plus (km - KmIni) / Speed hours. A
        /// positive result means the car is late. For example, with KmIni 10, Speed 60 and Km 11,
        /// the target is 60 s after TimeIni; being there 65 s after TimeIni gives 5.0. The result
        /// is null when there is no KmIni or Speed.
        /// </summary>
        private decimal? CalcTempoAtrasadoOuAdiantado()
        {
            decimal? td = null;
            try
            {
                if (SubStageActual?.KmIni != null)
                {
                    if (SubStageActual.Speed != null)
                    {
                        var km = odoTrip.Km;

                        long tTrecho = 0, tAgora = 0;
                        // While moving (Speed above 2), the time the current Km was set is used,
                        // so time and distance belong to the same reading; when nearly stopped,
                        // the current time is used instead.
                        if (odoTrip.Speed > 2)
                            tAgora = odoTrip.KmSetTicks;
                        else
                            tAgora = DateTimeService.Now.Ticks;

                        if (SubStageActual.Speed != 0)
                        {
                            tTrecho = Convert.ToInt64(((km - (decimal)SubStageActual.KmIni) / (decimal)SubStageActual.Speed) * TimeSpan.TicksPerHour) + SubStageActual.TimeIni.Ticks + Stage.StartTime.Ticks;
                        }
                        else
                        {
                            // A zero speed is a stop, so the target is simply the sub-stage end
                            // time.
                            tTrecho = SubStageActual.TimeFin.Ticks + Stage.StartTime.Ticks;
                        }

                        decimal tempo_atrasado = (tAgora - tTrecho) / (decimal)TimeSpan.TicksPerSecond;
                        // Under 2 seconds the value keeps two decimals; otherwise it keeps one.
                        if (Math.Abs(tempo_atrasado) < 2)
                            td = Math.Round(tempo_atrasado, 2);
                        else
                            td = Math.Round(tempo_atrasado, 1);
                    }
                }
            }
            catch (OverflowException)
            {
                // An overflow in the tick arithmetic gives null instead of a value.
                td = null;
            }

            return td;
        }

        public void CalcTrechoAtual()
        {
            // The sub-stage is adjusted first so that KmRegressiveSubStage and InFin refer to the
            // sub-stage the car is now in.
            bool trechoChanged = CalcTrechoAtualAux();

            bool inFin = false;
            if (SubStageActual != null)
            {
                if (SubStageActual.KmFin != null)
                {
                    KmRegressiveSubStage = (decimal)SubStageActual.KmFin - odoTrip.Km;

                    if (KmRegressiveSubStage < 0)
                        inFin = true;
                }
            }

            InFin = inFin;

            // The event is raised once, after all the nested moves the recursive step made.
            if (trechoChanged)
            {
                try
                {
                    SubStageChanged?.Invoke(SubStageActual);
                }
                catch (Exception ex)
                {
                    ErrorLogger.TrackError(ex);
                }
            }
        }

        /// <summary>
        /// Recursive: steps forward while Km is at or past KmFin and the next sub-stage has KmFin
        /// and Speed, and steps back while Km is below KmIni and a previous one exists. It stops at
        /// a sub-stage whose successor lacks KmFin or Speed. It returns true if any move happened.
        /// </summary>
        private bool CalcTrechoAtualAux()
        {
            bool result = false;
            if (SubStageActual != null)
            {
                if (SubStageActual.KmIni != null && SubStageActual.KmFin != null)
                {
                    if (odoTrip.Km >= SubStageActual.KmFin)
                    {
                        if (SubStageActual.Next != null
                            && SubStageActual.Next.KmFin != null
                            && SubStageActual.Next.Speed != null
                            && SubStageActual.Next.ZeroOnStart)
                        {
                            // The next sub-stage starts counting from zero, so the finished
                            // sub-stage's length is subtracted from the odometer before the
                            // recursion checks the new sub-stage against the corrected km. For
                            // example, KmFin 12.5 and Km 12.6 leave the odometer at 0.1.
                            odoTrip.AddKmsPrivate(-1 * (decimal)SubStageActual.KmFin);
                            SubStageActual = SubStageActual.Next;
                            CalcTrechoAtualAux();
                            odoTrip.OnPropertyChanged("Km");
                            result = true;
                        }
                        else if (SubStageActual.Next != null
                            && SubStageActual.Next.KmFin != null
                            && SubStageActual.Next.Speed != null)
                        {
                            SubStageActual = SubStageActual.Next;
                            CalcTrechoAtualAux();
                            result = true;
                        }
                    }
                    else if (odoTrip.Km < SubStageActual.KmIni && SubStageActual.Previous != null)
                    {
                        SubStageActual = SubStageActual.Previous;
                        // When moving back out of a sub-stage that zeroed on start, with
                        // ReversedKm set, the previous KmFin is added back, undoing the
                        // subtraction made on the way forward.
                        if (AppSettings.ReversedKm && SubStageActual.Next.ZeroOnStart)
                            odoTrip.AddKms((decimal)SubStageActual.KmFin);
                        CalcTrechoAtualAux();
                        result = true;
                    }
                }
            }

            return result;
        }

        public void InvokeSubStageChanged()
        {
            try
            {
                SubStageChanged?.Invoke(SubStageActual);
            }
            catch (Exception ex)
            {
                ErrorLogger.TrackError(ex);
            }
        }
        /// <summary>
        /// Forces the given sub-stage and moves the odometer to its KmIni plus the extra distance,
        /// returning the delta applied. For example, with KmIni 5, Km 7.2 and an extra 0.3, the
        /// delta is -1.9 and the odometer reads 5.3. CalcTrechoAtual may then move on again if that
        /// km lies outside the sub-stage. trecho.KmIni must be set.
        /// </summary>
        public decimal SetTrechoAtual(SubStageExtended trecho, decimal distanciaAdicional)
        {
            SubStageActual = trecho;

            decimal delta = (decimal)trecho.KmIni - odoTrip.Km + distanciaAdicional;
            odoTrip.AddKmsPrivate(delta);

            CalcTrechoAtual();

            odoTrip.OnPropertyChanged("Km");

            return delta;
        }

        /// <summary>
        /// Converts SubSetep Speed to string
        /// </summary>
        /// <returns>e.g.: HS: 50</returns>
        public string GetSubStageActualText()
        {
            // Shown when there is no sub-stage or it has no speed.
            string subStageText = "---"; // SubStage Velocity string

            if (SubStageActual?.Speed != null)
            {
                if (InFin)
                {
                    // "FIN"
                    subStageText = "FIN"; // SubStage Velocity string
                }
                else
                {
                    decimal spdDisplay = (decimal)SubStageActual.Speed;
                    // Speeds are converted by SPEED_MTS_MIN when the display unit is metres per
                    // minute.
                    if (AppSettings.Units == "mts/min")
                    {
                        spdDisplay *= AppSettings.SPEED_MTS_MIN;
                    }

                    // Speed type shows up to two decimals, Link and TablaKm show no decimals, and
                    // Neutral shows "NN". Any other type keeps "---".
                    if (SubStageActual.Type == SubStageType.Speed)
                    {
                        subStageText = Enums.SpeedSymbol;
                        subStageText += spdDisplay.ToString("0.##");
                    }
                    else if (SubStageActual.Type == SubStageType.Link)
                    {
                        subStageText = Enums.LinkSymbol;
                        subStageText += spdDisplay.ToString("f0");
                    }
                    else if (SubStageActual.Type == SubStageType.Neutral)
                    {
                        subStageText = "NN";
                    }
                    else if (SubStageActual.Type == SubStageType.TablaKm)
                    {
                        subStageText = Enums.TableKmSymbol;
                        subStageText += spdDisplay.ToString("f0");
                    }

                    // NEXT
                    var nextSubStage = SubStageActual.Next;
                    // The next sub-stage is appended after ">" only if it has a speed. In this
                    // part the Speed type is rounded to a whole number.
                    if (nextSubStage != null)
                    {
                        if (nextSubStage.Speed != null)
                        {
                            decimal nextSpdDisplay = (decimal)nextSubStage.Speed;
                            if (AppSettings.Units == "mts/min")
                            {
                                nextSpdDisplay *= AppSettings.SPEED_MTS_MIN;
                            }

                            subStageText += ">";
                            if (nextSubStage.Type == SubStageType.Speed)
                            {
                                subStageText += Enums.SpeedSymbol;
                                subStageText += nextSpdDisplay.ToString("0");
                            }
                            else if (nextSubStage.Type == SubStageType.Link)
                            {
                                subStageText += Enums.LinkSymbol;
                                subStageText += nextSpdDisplay.ToString("f0");
                            }
                            else if (nextSubStage.Type == SubStageType.Neutral)
                            {
                                subStageText += "NN";
                            }
                            else if (nextSubStage.Type == SubStageType.TablaKm)
                            {
                                subStageText += Enums.TableKmSymbol;
                                subStageText += nextSpdDisplay.ToString("f0");
                            }
                        }
                    }
                }
            }

            return subStageText;
        }

        /// <summary>
        /// Convert Stage References to RoadBookLines
        /// </summary>
        /// <returns></returns>
        public List<RoadBookLine> GetRoadBookLines(EventHandler onSetStartTimeClick, EventHandler onLineDoubleTapped)
        {
            var lines = new List<RoadBookLine>();
            // Stage and Stage.References must be set.
            foreach (var sr in Stage.References)
            {
                var line = new RoadBookLine();
                {
                    line.RefNumber = sr.Number;
                    line.KmPartial = sr.Parcial;
                    line.Km = sr.Km;
                    line.Decimals = sr.Decimals;
                    line.ZeroOnStart = sr.Zero;
                    line.RefXXX = sr.RefXXX;
                    line.Exac = sr.Exac;
                    line.CreatedInsideApp = sr.CreatedInsideApp;

                    line.TulipImages = sr.TulipImages;
                    line.TulipInfo = sr.Info;
                    if (sr.SubStageNumber != null)
                    {
                        // SingleOrDefault throws if two sub-stages share the same Number.
                        var subStage = Stage.SubStages.SingleOrDefault(s => s.Number == sr.SubStageNumber);
                        if (subStage != null)
                        {
                            line.SubStageType = GetSubStageTypeText(subStage);
                            line.SubStageNumber = subStage.Number;
                        }
                    }

                    line.Latitude = sr.Latitude;
                    line.Longitude = sr.Longitude;
                    line.Accuracy = sr.Accuracy;
                    line.AutoAdjustByGpsPosition = sr.AutoAdjustByGpsPosition;
                    line.OnSetStartTimeClick = onSetStartTimeClick;
                    line.OnLineDoubleTap = onLineDoubleTapped;

                    lines.Add(line);
                }
            }

            // Each line is linked to its neighbours; the first has no Previous and the last has no
            // Next.
            for (int i = 0; i < lines.Count; i++)
            {
                if (i - 1 >= 0)
                    lines[i].Previous = lines[i - 1];
                if (i + 1 < lines.Count)
                    lines[i].Next = lines[i + 1];
            }
            return lines;
        }

        /// <summary>
        /// Records OdoTrip.Km and chronometer as SubStages of the "C" copy of the Stage
        /// </summary>
        public void GrabarCalcar()
        {
            // Runs on the thread pool, so Km and the chronometer are read when the task runs, not
            // when the call is made.
            Task.Run(() =>
            {
                var now = Chronometer();
                var kmActual = odoTrip.Km;

                // The recording stage is found by its "C"-prefixed name and created and added to
                // the race on the first call.
                var stageName = "C" + Stage.Name;
                var stageSaving = Race.Stages.FirstOrDefault(x => x.Name == stageName);
                if (stageSaving == null)
                {
                    stageSaving = new Stage<SubStageEditorModel> { Name = stageName };
                    Race.Stages.Add(stageSaving);
                }

                // Before the stage start, or with the odometer at zero, earlier recordings are
                // discarded and the check restarts.
                if (now < TimeSpan.Zero || kmActual == 0)
                {
                    ResetCalcar(stageSaving);
                    return;
                }

                // Acts only once the odometer has moved more than CalcarInterval, in either
                // direction, since the last check.
                if (Math.Abs(kmLastCheckCalcar - kmActual) > AppSettings.CalcarInterval)
                {
                    kmLastCheckCalcar = kmActual;
                    SubStageEditorModel sub = null;
                    var subLast = stageSaving.SubStages.Count > 0 ? stageSaving.SubStages[stageSaving.SubStages.Count - 1] : null;
                    // The first segment runs from 0 to the current km, and only once at least one
                    // interval has been driven.
                    if (subLast == null && kmActual >= AppSettings.CalcarInterval)
                    {
                        sub = new SubStageEditorModel
                        {
                            KmIni = 0,
                            KmFin = kmActual,
                            TimeIni = TimeSpan.Zero,
                            TimeFin = now,
                            Duration = now,
                            ZeroOnStart = true
                        };
                    }
                    else if (subLast != null && subLast.KmFin + AppSettings.CalcarInterval < kmActual)
                    {
                        // Later segments continue from the last segment's KmFin and TimeFin, and
                        // only when the odometer is more than one interval beyond it.
                        sub = new SubStageEditorModel
                        {
                            KmIni = subLast.KmFin,
                            KmFin = kmActual,
                            TimeIni = subLast.TimeFin,
                            TimeFin = now,
                            Duration = now - subLast.TimeFin
                        };
                    }

                    if (sub != null)
                    {
                        sub.Type = SubStageType.Speed;
                        // Speed is km over elapsed hours. For example, 2 km in 2 minutes is 2 /
                        // (1/30) = 60.
                        sub.KmPartial = (decimal)(sub.KmFin - sub.KmIni);
                        var elapsed = sub.TimeFin - sub.TimeIni;
                        sub.Speed = sub.KmPartial / (decimal)elapsed.TotalHours;
                        // Segments are numbered from 1 in recording order, and the race is saved
                        // after each one is added.
                        sub.Number = stageSaving.SubStages.Count + 1;
                        stageSaving.SubStages.Add(sub);
                        Race.SaveRace();
                    }
                }
            });
        }

        public void ResetCalcar(Stage<SubStageEditorModel> stageSaving)
        {
            // Resetting to -1 lets the next check run again at once.
            kmLastCheckCalcar = -1;
            if (stageSaving.SubStages.Count > 0)
            {
                stageSaving.SubStages = new SubStages<SubStageEditorModel>();
            }
        }

        public void GetActualReference(out Reference actualRef, out Reference nextRef)
        {
            actualRef = null;
            nextRef = null;
            // With no next reference there is no distance left to one.
            KmRegressiveReference = 0;
            if (Stage != null && Stage.References != null && SubStageActual != null && odoTrip != null)
            {
                // The current reference is looked up by sub-stage number and odometer km, and the
                // next one is the reference numbered one higher.
                actualRef = Stage.GetRefByKm(SubStageActual.Number, odoTrip.Km);
                if (actualRef != null)
                {
                    int refNum = actualRef.Number;
                    nextRef = Stage.References.FirstOrDefault(r => r.Number == refNum + 1);
                    if (nextRef != null)
                    {
                        KmRegressiveReference = nextRef.Km - odoTrip.Km;
                    }
                }
            }
        }

        /// <summary>
        /// Generate TablaLines by km interval
        /// </summary>
        /// <param name="kmInterval"></param>
        /// <returns></returns>
        public ObservableCollection<TablaLine> GetTablaLines(decimal kmInterval, EventHandler onSetStartTimeClick, EventHandler onLineDoubleTapped)
        {
            var lines = new ObservableCollection<TablaLine>();

            try
            {
                if (SubStageActual != null)
                {
                    var subStage = SubStageActual;
                    if (subStage.KmIni != null && subStage.KmFin != null)
                    {
                        // One line every kmInterval after KmIni, not including KmIni itself. For
                        // example, with KmIni 2, KmFin 3.1 and interval 0.5, the distance is 1.1,
                        // which gives 2 lines at 2.5 and 3.0. An error, such as a zero interval,
                        // is logged and leaves the list empty.
                        decimal dist = (decimal)(subStage.KmFin - subStage.KmIni);

                        decimal lCount = Math.Floor(dist / kmInterval);
                        for (int i = 1; i <= lCount; i++)
                        {
                            var line = new TablaLine();
                            line.Km = (decimal)(subStage.KmIni + (kmInterval * i));
                            line.OnLineDoubleTap = onLineDoubleTapped;

                            lines.Add(line);
                        }
                    }
                }

                for (int i = 0; i < lines.Count; i++)
                {
                    if (i - 1 >= 0)
                        lines[i].Previous = lines[i - 1];
                    if (i + 1 < lines.Count)
                        lines[i].Next = lines[i + 1];
                }
            }
            catch (Exception ex)
            {
                var ex2 = new Exception("ERROR ON StageNavigator.GetTablaLines", ex);
                ErrorLogger.TrackError(ex2);
            }

            // Stored even when empty, so CalcTablaTimes never works from an older list.
            tablaLines = lines;

            return lines;
        }

        public int CalcTablaTimes()
        {
            int numOfPassedLines = 0;

            if (odoTrip != null && tablaLines != null)
            {
                decimal kmActual = odoTrip.Km;
                decimal kmHVelocity = odoTrip.Speed;
                TimeSpan chronometer = StageNavigationService.Instance.RegularityData.Chronometer;
                for (int i = 0; i < tablaLines.Count; i++)
                {
                    var line = tablaLines[i];
                    // A line counts as passed once the odometer reaches its km; the method returns
                    // how many are passed.
                    line.IsPassed = kmActual >= line.Km;
                    if (!line.IsPassed)
                    {
                        if (kmHVelocity > 0)
                        {
                            decimal kmDelta = line.Km - kmActual;
                            try
                            {
                                // Estimated arrival time is the remaining km over the current
                                // speed, as hours, added to the chronometer. For example, 0.5 km
                                // at 60 gives 30 s after the current chronometer.
                                line.Time = TimeSpan.FromHours(Convert.ToDouble(kmDelta / kmHVelocity)) + chronometer;
                            }
                            catch
                            {
                                // If the conversion fails, or the car is not moving, the time is
                                // zero.
                                line.Time = TimeSpan.Zero;
                            }
                        }
                        else
                        {
                            line.Time = TimeSpan.Zero;
                        }
                    }
                    else
                    {
                        numOfPassedLines++;
                    }
                }

                // Only when not connected as pilot is TablaTime updated. Before the start it shows
                // the time-to-ideal text; after it, the first unpassed line's time as mm:ss.f, or
                // "??:??" once every line is passed.
                if (!AppSettings.IsConnectedAsPilot)
                {
                    if (chronometer < TimeSpan.Zero)
                    {
                        StageNavigationService.Instance.RegularityData.TablaTime = StageNavigationService.Instance.RegularityData.TimeToIdealText;
                    }
                    else
                    {
                        var closestLine = tablaLines.FirstOrDefault(x => !x.IsPassed);
                        StageNavigationService.Instance.RegularityData.TablaTime = closestLine != null ? closestLine.Time.ToString("mm\\:ss\\.f") : "??:??";
                    }
                }
            }

            return numOfPassedLines;
        }

        public int GetRadarSpeed()
        {
            // FixedRadar is the ceiling. It is lowered to the reference speed plus PercentageRadar
            // percent, floored. The pilot uses the trip average and others use the sub-stage
            // speed. For example, a speed of 50 with 10% gives 55, which replaces a fixed value of
            // 80. In FIN the fixed value is kept.
            int radarSpd = AppSettings.FixedRadar;
            if (!InFin)
            {
                if (AppSettings.IsConnectedAsPilot)
                {
                    if (odoTrip != null)
                    {
                        int referenceRadarSpd = (int)Math.Floor(odoTrip.Average * (1 + (decimal)AppSettings.PercentageRadar / 100));
                        if (referenceRadarSpd < radarSpd)
                            radarSpd = referenceRadarSpd;
                    }
                }
                else if (SubStageActual != null)
                {
                    if (SubStageActual.Speed != null)
                    {
                        int referenceRadarSpd = (int)Math.Floor((decimal)SubStageActual.Speed * (1 + (decimal)AppSettings.PercentageRadar / 100));
                        if (referenceRadarSpd < radarSpd)
                            radarSpd = referenceRadarSpd;
                    }
                }
            }

            return radarSpd;
        }

        #region STATICS

        /// <summary>
        /// Speed sub-stages show their speed, or "??" without one. Other types show a symbol for
        /// Link or Neutral (none for the rest) followed by the duration: under a minute in whole
        /// seconds with "s", otherwise in minutes to one decimal with an apostrophe. For example,
        /// 90 s gives 1.5 with an apostrophe.
        /// </summary>
        private static string GetSubStageTypeText(SubStageExtended subStage)
        {
            string text = "";

            if (subStage.Type == SubStageType.Speed)
            {
                text += Enums.SpeedSymbol;
                string spd = "??";
                if (subStage.Speed != null)
                {
                    if (AppSettings.Units == "mts/min")
                    {
                        spd = (subStage.Speed.Value * AppSettings.SPEED_MTS_MIN).ToString("f0");
                    }
                    else
                    {
                        spd = subStage.Speed.Value.ToString("#.##");
                    }
                }
                text += spd;
            }
            else
            {
                if (subStage.Type == SubStageType.Link)
                {
                    text += Enums.LinkSymbol;
                }
                else if (subStage.Type == SubStageType.Neutral)
                {
                    text += Enums.NeutralSymbol;
                }

                // Duration
                if (subStage.Duration < new TimeSpan(0, 1, 0))
                    text += subStage.Duration.TotalSeconds.ToString("f0") + "s";
                else
                    text += subStage.Duration.TotalMinutes.ToString("#.#") + "'";
            }

            return text;
        }

        #endregion
    }
}
