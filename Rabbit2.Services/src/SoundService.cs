/*
 * Plays the app's audio cues through a platform sound service obtained from DependencyService, and
 * speaks text with Xamarin.Essentials TextToSpeech. Sounds are registered under string keys at
 * construction and played by key, and AppSettings.SilenceMode mutes them all. The warning methods
 * are meant to be called repeatedly and throttle themselves with a timestamp per warning. A cue
 * therefore repeats at a fixed or deviation-dependent interval rather than on every call.
 */
using Rabbit2.Services.CrossInterfaces;
using Rabbit2.Services.Helpers;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Rabbit2.Services
{
    public class SoundService
    {
        public static SoundService Instance;

        ICrossSounds crossSound;

        /// <summary>
        /// Set to the construction time, so each throttled warning stays quiet for its first
        /// interval; the km warning, for example, cannot sound during roughly the first four
        /// seconds.
        /// </summary>
        private DateTime lastSoundWarning = DateTime.Now;
        private DateTime lastSoundKmRevertedOrPausedWarning = DateTime.Now;
        private DateTime lastConnectionAlertWarning = DateTime.Now;
        /// <summary>
        /// Last whole-second countdown value seen. Zero means none yet, so a call that finds zero
        /// only records its value.
        /// </summary>
        private decimal lastTimeCountdown = 0;

        /// <summary>
        /// Both are 100 ms, so the offset added to the last warning time is the same whichever
        /// direction is signalled.
        /// </summary>
        private const int GoFastDuration = 100;
        private const int GoSlowDuration = 100;

        /// <summary>
        /// Each construction replaces Instance. The keys registered here are the ones the play
        /// methods below pass to CrossSoundPlay, so a renamed key must change in both places.
        /// </summary>
        public SoundService()
        {
            Instance = this;
            crossSound = DependencyService.Get<ICrossSounds>();
            crossSound.Initialize();
            crossSound.PrepareSound("Beep", "digi_click.mp3");
            crossSound.PrepareSound("BeepChangeSubStage", "chime_lite_ding_duo.mp3");
            crossSound.PrepareSound("BeepWaypointRecorded", "beep_digi_arp_up.mp3");
            crossSound.PrepareSound("GoFast", "beep_short_on.mp3");
            crossSound.PrepareSound("GoSlow", "beep_short_off.mp3");
            crossSound.PrepareSound("BeepKmRevertedOrPaused", "music_marimba_chord_down.mp3");
            crossSound.PrepareSound("OdometerDisconectedBeep", "etc_space_alarm.mp3"); 
            crossSound.PrepareSound("PcBeep", "music_vibelong_confirm_hi.mp3"); 
        }

        public void Speak(string text)
        {
            if (AppSettings.SilenceMode)
                return;

            // Speech runs on a worker task that is not awaited, so the caller returns at once and
            // speech errors are dropped.
            Task.Run(async () =>
            {
                try
                {
                    await TextToSpeech.SpeakAsync(text);
                }
                catch (Exception)
                {

                }
            });
        }

        public void Beep()
        {
            CrossSoundPlay("Beep");
        }

        public void BeepChangeSubStage()
        {
            CrossSoundPlay("BeepChangeSubStage");
        }

        public void BeepWaypointRecorded()
        {
            CrossSoundPlay("BeepWaypointRecorded");
        }

        public void BeepKmRevertedOrPaused()
        {
            CrossSoundPlay("BeepKmRevertedOrPaused");
        }

        public void GoFast()
        {
            CrossSoundPlay("GoFast");
        }

        public void GoSlow()
        {
            CrossSoundPlay("GoSlow");
        }

        /// <summary>
        /// Gated by SoundDelayedOrAdvanced rather than only by SilenceMode. With that setting off,
        /// the connection alarm stays silent even though ConnectionAlertWarning still records a
        /// warning time.
        /// </summary>
        public void OdometerDisconectedBeep()
        {
            // Si se pulsa silencio no suena alarma
            if (AppSettings.SoundDelayedOrAdvanced)
                CrossSoundPlay("OdometerDisconectedBeep");
        }

        public void PcBeep()
        {
            CrossSoundPlay("PcBeep");
        }

        private void CrossSoundPlay(string key)
        {
            if (AppSettings.SilenceMode)
                return;

            try
            {
                crossSound.Play(key);
            }
            catch
            {
                /*Sound not critical, and also this gives an error for forms heavy devices*/
            }
        }

        /// <summary>
        /// When positive, needs to go faster to arrive on time at the end.
        /// When negative, needs to go slower to arrive on time at the end.
        /// </summary>
        /// <param name="secondsDelayedOrAdvanced"></param>
        public void AlertDelayedOrAdvanced(decimal secondsDelayedOrAdvanced)
        {
            // We are using AppSetting.SoundDelayedOrAdvanced for all
            // Before AppSetting.SoundDelayedOrAdvanced was for Beep, and now is when
            // we should append a sound for the speak
            if (AppSettings.SoundDelayedOrAdvanced)
            {
                if (AppSettings.SilenceMode)
                    return;

                decimal absSecAdvOrDelayed = Math.Abs(secondsDelayedOrAdvanced);
                bool goToThatEnd = secondsDelayedOrAdvanced > 0;

                //Acumulativo
                TimeSpan twoBeeps = TimeSpan.Zero;

                decimal limTime = AppSettings.TimeDelayedOrAdvancedLimit;

                // The interval between beeps depends on how far past the limit the deviation is.
                // With a limit of 3 and -4.0 seconds, 4.0 falls in the band above 3.65 up to 4.4,
                // so the interval is 1 s and, the sign being negative, GoSlow plays. Below the
                // limit the interval stays zero and nothing plays; beyond the limit plus 4.9 it is
                // 3 s.
                if (absSecAdvOrDelayed >= limTime && absSecAdvOrDelayed <= limTime + 0.65m)
                    twoBeeps = new TimeSpan(0, 0, 0, 1, 500);
                else if (absSecAdvOrDelayed > limTime + 0.65m && absSecAdvOrDelayed <= limTime + 1.4m)
                    twoBeeps = new TimeSpan(0, 0, 0, 1, 000);
                else if (absSecAdvOrDelayed > limTime + 1.4m && absSecAdvOrDelayed <= limTime + 2.9m)
                    twoBeeps = new TimeSpan(0, 0, 0, 0, 500);
                else if (absSecAdvOrDelayed > limTime + 2.9m && absSecAdvOrDelayed <= limTime + 4.9m)
                    twoBeeps = new TimeSpan(0, 0, 0, 0, 100);
                else if (absSecAdvOrDelayed > limTime + 4.9m)
                    twoBeeps = new TimeSpan(0, 0, 0, 3, 000);

                var durationFast = goToThatEnd ? GoFastDuration : GoSlowDuration;
                // Time since the last beep ended, counting the beep as lasting durationFast. A
                // beep plays only when this exceeds the chosen interval, so in the 1 s band beeps
                // start at least 1.1 s apart.
                var lastRealSoundElapsed = (DateTime.Now - lastSoundWarning.AddMilliseconds(durationFast));

                if (twoBeeps != TimeSpan.Zero && lastRealSoundElapsed > twoBeeps)
                {
                    if (goToThatEnd)
                        GoFast();
                    else
                        GoSlow();

                    lastSoundWarning = DateTime.Now;
                }
            }
        }

        public void SoundKmRevertedOrPausedWarning()
        {
            // Si se pulsa silencio no suena alarma
            if (AppSettings.SilenceMode)
                return;

            if (AppSettings.ReversedKm || AppSettings.PausedKm)
            {
                //Acumulativo
                TimeSpan twoBeeps = new TimeSpan(0, 0, 0, 3, 000);
                // With the 1000 ms offset and the 3 s interval, this warning repeats at most about
                // every four seconds while the odometer is reversed or paused.
                var lastRealSoundElapsed = (DateTime.Now - lastSoundKmRevertedOrPausedWarning.AddMilliseconds(1000));

                if (twoBeeps != TimeSpan.Zero && lastRealSoundElapsed > twoBeeps)
                {
                    BeepKmRevertedOrPaused();
                    lastSoundKmRevertedOrPausedWarning = DateTime.Now;
                }
            }
        }

        public void ConnectionAlertWarning()
        {
            // Si se pulsa silencio no suena alarma
            if (AppSettings.SilenceMode)
                return;

            //Acumulativo
            TimeSpan twoBeeps = new TimeSpan(0, 0, 0, 3, 000);
            // Same four-second spacing as the km warning.
            var lastRealSoundElapsed = (DateTime.Now - lastConnectionAlertWarning.AddMilliseconds(1000));

            if (twoBeeps != TimeSpan.Zero && lastRealSoundElapsed > twoBeeps)
            {
                OdometerDisconectedBeep();
                lastConnectionAlertWarning = DateTime.Now;
            }
        }

        public void AlertTimeCountdown(decimal timeCountdown)
        {
            // Si se pulsa silencio no suena alarma
            if (AppSettings.SilenceMode)
                return;

            // Rounds up so the spoken number is the current second: 9.2 seconds left gives 10.
            var time = Math.Ceiling(timeCountdown);

            // Speaks only when the whole-second value changes, so many calls per second still say
            // each number once.
            if (lastTimeCountdown != 0 && lastTimeCountdown != time)
            {
                // Announces 30, 20 and 15, then every second from 10 down to 1; the zero is
                // spoken once, after "1", below.
                if (time == 30 || time == 20 || time == 15)
                    Speak($"{time}");
                else if (time <= 10 && time > 0)
                {
                    Speak($"{time}");

                    // Zero never passes the time > 0 test, so it is spoken from here, one second
                    // after "1", on a separate task.
                    if (time == 1)
                    {
                        Task.Run(() => {
                            Task.Delay(1000).Wait();
                            Speak("0");
                        });
                    }
                }
            }
            // Stored even when nothing is spoken. A stored 0 makes the next call act like a first
            // call and say nothing.
            lastTimeCountdown = time;
        }
    }
}
