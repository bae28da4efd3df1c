/*
 * Event argument classes that carry a project's progress, Z value, geometry-finish state, finish
 * result and info text to event handlers; each only stores its constructor arguments.
 */
using System;

namespace RhinoEmboss.Kernel
{
    #region Project Progress

    public class ProjectProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Both counts are nullable, so a sender can leave either one out.
        /// </summary>
        public readonly int? CurrentValue;
        public readonly bool Increment;
        public readonly int? MaxValue;
        public readonly string TimeLeft;

        /// <summary>
        /// The increment argument is optional and is false when a caller omits it.
        /// </summary>
        public ProjectProgressEventArgs(string timeLeft, int? currentValue,
                        int? maxValue, bool increment = false)
        {
            CurrentValue = currentValue;
            MaxValue = maxValue;
            Increment = increment;
            TimeLeft = timeLeft;
        }
    }

    #endregion

    #region Project Z changed

    public class ProjectZchangedEventArgs : EventArgs
    {
        public readonly float Z;

        public ProjectZchangedEventArgs(float z)
        {
            Z = z;
        }
    }

    #endregion

    #region Calculate Geometry finish

    public class CalculateGeomteryFinish : EventArgs
    {
        /// <summary>
        /// Unlike the other classes' fields, this one is not readonly, so handlers can change it
        /// after construction.
        /// </summary>
        public bool CanceledByUser;

        public CalculateGeomteryFinish(bool canceledByUser)
        {
            CanceledByUser = canceledByUser;
        }
    }

    #endregion

    #region Project finish

    public class ProjectFinishEventArgs : EventArgs
    {
        public readonly bool CloseDialog;
        /// <summary>
        /// Typed as object, so handlers must cast it to whatever the sender passed.
        /// </summary>
        public readonly object Object;

        public ProjectFinishEventArgs(bool closeDialog, object obj)
        {
            CloseDialog = closeDialog;
            Object = obj;
        }
    }

    #endregion

    #region Set Info text

    public class ProjectInfoTextEventArgs : EventArgs
    {
        public readonly string InfoText;

        public ProjectInfoTextEventArgs(string infoText)
        {
            InfoText = infoText;
        }
    }

    #endregion
}
