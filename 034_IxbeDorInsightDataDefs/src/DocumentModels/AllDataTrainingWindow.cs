/*
 * AllDataTrainingWindow is a training window with no settings, so any two instances are equal: the
 * typed Equals is true for any non-null argument, and the hash code is a constant 0.
 */
#region


#endregion

namespace IxbeDor.Insight.DataDefs.DocumentModels
{
    #region Using Directives

    #endregion

    public sealed class AllDataTrainingWindow : TrainingWindow
    {
        public bool Equals(AllDataTrainingWindow other)
        {
            return !ReferenceEquals(null, other);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The exact type check keeps other TrainingWindow kinds unequal.
            if (obj.GetType() != typeof (AllDataTrainingWindow)) return false;
            return Equals((AllDataTrainingWindow) obj);
        }

        public override int GetHashCode()
        {
            return 0;
        }
    }
}
