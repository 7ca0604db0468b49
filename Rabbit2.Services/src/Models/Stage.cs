/*
 * A stage has a name, a start time, its sub-stage rows and its reference list, and the constructor
 * creates both collections empty. GetRefByKm finds the reference that applies at a given distance,
 * and CalculateReferencesPartials fills in each reference's distance from the one before it. Only
 * Name and StartTime raise change notifications.
 */
using Rabbit2.Services.Helpers;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Rabbit2.Services.Models
{
    public class Stage<T> : MyNotifyPropertyChanged where T : SubStageExtended
    {
        private string _Name;
        public string Name
        {
            get { return _Name; }
            set { SetField(ref _Name, value); }
        }

        private DateTime _StartTime;
        public DateTime StartTime
        {
            get { return _StartTime; }
            set { SetField(ref _StartTime, value); }
        }

        private bool _CopyTime;
        public bool CopyTime
        {
            get { return _CopyTime; }
            set { _CopyTime = value; }
        }

        private SubStages<T> _subStages;
        public SubStages<T> SubStages
        {
            get { return _subStages; }
            set { _subStages = value; }
        }

        private ObservableCollection<Reference> _references;
        public ObservableCollection<Reference> References
        {
            get { return _references; }
            set { _references = value; }
        }

        public Stage()
        {
            SubStages = new SubStages<T>();
            References = new ObservableCollection<Reference>();
        }

        /// <summary>
        /// Walks the references in list order, keeping the last one passed and stopping at the
        /// first non-Zero one beyond km, which is returned only if nothing came before it. With Km
        /// 0 (Zero), 1.5 and 3.2 and km 2, the result is 1.5. With km 0.5 and a first Km of 1.5,
        /// the result is also 1.5. An empty list gives null.
        /// </summary>
        public Reference GetRefByKm(int subStageNum, decimal km)
        {
            Reference reference = null;

            // Sub-stage filtering applies only if at least one reference has a non-zero
            // SubStageNumber; otherwise every reference is searched.
            if (_references.Any(r => r.SubStageNumber.HasValue && r.SubStageNumber != 0))
            {
                foreach (var r in _references.Where(r => r.SubStageNumber == subStageNum).ToList())
                {
                    if (!r.Zero && r.Km > km)
                    {
                        if (reference != null)
                            break;

                        reference = r;
                        break;
                    }

                    reference = r;
                }
            }
            else
            {
                foreach (var r in _references)
                {
                    if (!r.Zero && r.Km > km)
                    {
                        if (reference != null)
                            break;

                        reference = r;
                        break;
                    }

                    reference = r;
                }
            }

            return reference;
        }

        /// <summary>
        /// Km values 1.5 and 3.2 give Parcial 1.5 and 1.7, because the first is measured from 0.
        /// </summary>
        public void CalculateReferencesPartials()
        {
            if (_references != null)
            {
                decimal last = 0;
                foreach (var reference in _references)
                {
                    reference.Parcial = (reference.Km - last);
                    last = reference.Km;
                }
            }
        }
    }
}
