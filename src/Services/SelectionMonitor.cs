/*
 * Turns bursts of Rhino selection and object events into a single Changed notification. Each event
 * restarts a short UI timer, and Changed is raised only once that timer runs out. The constructor
 * subscribes to static RhinoDoc events, so a monitor keeps receiving them until Dispose
 * unsubscribes and releases the timer. GetSelectedObjects is a separate static helper that copies
 * the current selection of a document into a list.
 */
using System;
using System.Collections.Generic;
using Eto.Forms;
using Rhino;
using Rhino.DocObjects;

namespace Resin3Calculator.Services
{
    /// <summary>
    /// Beobachtet Änderungen an der aktuellen Auswahl in Rhino und löst ein
    /// entprellt gefeuertes Ereignis aus, sobald alle Auswahl-Events einer
    /// Selektionsaktion abgearbeitet wurden.
    /// </summary>
    public sealed class SelectionMonitor : IDisposable
    {
        /// <summary>
        /// Restarted on every event, so its Elapsed fires only after a full interval passes with no
        /// further event.
        /// </summary>
        private readonly UITimer _debounceTimer;
        private bool _disposed;

        /// <summary>
        /// Wird einmalig gefeuert, sobald sich die Auswahl in Rhino geändert
        /// und weitere Auswahl-Events abgelaufen sind.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// With the default of 0.12 seconds, five events 50 ms apart restart the timer each time,
        /// and Changed fires once, about 120 ms after the last event.
        /// </summary>
        public SelectionMonitor(double debounceSeconds = 0.12)
        {
            _debounceTimer = new UITimer { Interval = debounceSeconds };
            _debounceTimer.Elapsed += OnDebounceElapsed;

            RhinoDoc.SelectObjects += OnRelevantEvent;
            RhinoDoc.DeselectObjects += OnRelevantEvent;
            RhinoDoc.DeselectAllObjects += OnRelevantEvent;
            // Object replacement, addition and deletion also schedule a refresh, not only changes
            // to the selection.
            RhinoDoc.ReplaceRhinoObject += OnRelevantEvent;
            RhinoDoc.AddRhinoObject += OnRelevantEvent;
            RhinoDoc.DeleteRhinoObject += OnRelevantEvent;
        }

        private void OnRelevantEvent(object sender, EventArgs e)
        {
            ScheduleRefresh();
        }

        private void ScheduleRefresh()
        {
            // After Dispose, no new countdown is started.
            if (_disposed)
            {
                return;
            }

            // Stopping before starting resets the countdown, which makes the timer wait for a
            // quiet period.
            _debounceTimer.Stop();
            _debounceTimer.Start();
        }

        private void OnDebounceElapsed(object sender, EventArgs e)
        {
            // The timer is stopped so that it fires once per burst instead of repeating every
            // interval.
            _debounceTimer.Stop();
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Liefert die aktuell ausgewählten Objekte des Dokuments, ohne
        /// Lichter und Griffe.
        /// </summary>
        public static IReadOnlyList<RhinoObject> GetSelectedObjects(RhinoDoc doc)
        {
            List<RhinoObject> result = new List<RhinoObject>();
            if (doc == null)
            {
                return result;
            }

            // Lights and grip objects are excluded from the result.
            foreach (RhinoObject obj in doc.Objects.GetSelectedObjects(includeLights: false, includeGrips: false))
            {
                result.Add(obj);
            }

            return result;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            // The flag is set first, so a second Dispose returns at once and later events can no
            // longer restart the timer.
            _disposed = true;

            RhinoDoc.SelectObjects -= OnRelevantEvent;
            RhinoDoc.DeselectObjects -= OnRelevantEvent;
            RhinoDoc.DeselectAllObjects -= OnRelevantEvent;
            RhinoDoc.ReplaceRhinoObject -= OnRelevantEvent;
            RhinoDoc.AddRhinoObject -= OnRelevantEvent;
            RhinoDoc.DeleteRhinoObject -= OnRelevantEvent;

            _debounceTimer.Stop();
            _debounceTimer.Elapsed -= OnDebounceElapsed;
            _debounceTimer.Dispose();
        }
    }
}
