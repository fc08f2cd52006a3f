/*
 * Holds one effector's curves in time order and tracks which curves are already on the device.
 * Callers of AddCurve, MarkTransmitted and ClearAllCurves touch only the two concurrent queues and
 * the clear flag. The two lists change only inside GetHighestPriorityUntransmittedCurve and its
 * helpers. Each call first applies a pending clear, then moves transmitted curves to the device
 * list, takes in new curves and drops expired ones, and only then returns the head curve.
 */
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace CalveVan {
    public class CurveSet {
        /// <summary>
        /// Set by ClearAllCurves and acted on by the next GetHighestPriorityUntransmittedCurve
        /// call, because that method is the one that changes the lists.
        /// </summary>
        private volatile bool shouldClear = false;


        /// <summary>
        /// Kept in time order: a curve is added only if it starts no earlier than the current last
        /// curve ends.
        /// </summary>
        List<ISerialCurve> _curves = new List<ISerialCurve>();
        /// <summary>
        /// Curves that have been sent but are not yet 5 ms past their end. The count of this list
        /// is compared with the buffer size.
        /// </summary>
        List<ISerialCurve> _curvesOnDevice = new List<ISerialCurve>();
        private ConcurrentQueue<ISerialCurve> _incomingCurvesQueue = new ConcurrentQueue<ISerialCurve>();
        private ConcurrentQueue<ISerialCurve> _transmittedCurvesQueue = new ConcurrentQueue<ISerialCurve>();

        public void AddCurve(ISerialCurve curve) {
            Utils.AssertNotNull(curve);
            _incomingCurvesQueue.Enqueue(curve);
        }

        public void MarkTransmitted(ISerialCurve curve) {
            Utils.AssertNotNull(curve);
            _transmittedCurvesQueue.Enqueue(curve);

        }

        public void ClearAllCurves() {
            _incomingCurvesQueue = new ConcurrentQueue<ISerialCurve>();
            _transmittedCurvesQueue = new ConcurrentQueue<ISerialCurve>();
            shouldClear = true;
        }

        long cachedTime;

        public ISerialCurve GetHighestPriorityUntransmittedCurve(int curveBufferSize) {

            if (shouldClear) {
                _curves = new List<ISerialCurve>();
                _curvesOnDevice = new List<ISerialCurve>();
                // Drains transmit marks queued since the clear, because they refer to curves that
                // were discarded.
                while (_transmittedCurvesQueue.TryDequeue(out _)) { }
                shouldClear = false;
            }

            // One timestamp is taken per pass, so every expiry check in the pass uses the same
            // time.
            cachedTime = SerialTime.Now;

            ProcessTransmittedQueue();
            ProcessIncomingQueue();
            RemoveExpired();

            // For example, with a buffer size of 2 and two curves still on the device, the method
            // returns null until one of them expires.
            if(_curvesOnDevice.Count >= curveBufferSize) { // don't increase past the number of curves
                return null;
            }
            if(_curves.Count == 0) { // don't send curves if we don't have any
                return null;
            }

            return _curves[0];
        }

        private void ProcessTransmittedQueue() {
            while (true) {
                // Each transmitted curve must be the current head; it moves from _curves to
                // _curvesOnDevice.
                _transmittedCurvesQueue.TryDequeue(out ISerialCurve transmittedCurve);
                if (transmittedCurve == null) {
                    break;
                }

                Utils.AssertThat(!_curvesOnDevice.Contains(transmittedCurve), "Curve already transmitted!");
                Utils.AssertThat(_curves.Count > 0, "Tried to transmit curve when curve set is empty.");
                Utils.AssertThat(_curves[0] == transmittedCurve, "Tried to transmit something other than the first curve");

                _curvesOnDevice.Add(transmittedCurve);
                _curves.RemoveAt(0);
            }
        }

        private void ProcessIncomingQueue() {
            while (_incomingCurvesQueue.Count > 0) {
                _incomingCurvesQueue.TryDequeue(out ISerialCurve curve);
                if (curve == null) {
                    break;
                }

                // A duplicate or out-of-order curve is logged and dropped. The return ends this
                // pass, so curves still queued wait for the next call.
                if (_curves.Contains(curve)) {
                    Utils.Log("Curve Dropped (duplicate)", LogLevel.Warning);
                    return;
                }

                if (_curves.Count > 0) {
                    ISerialCurve previousLastCurve = _curves[_curves.Count - 1];
                    // For example, if the last curve ends at 2000, a curve starting at 1999 is
                    // dropped and one starting at 2000 is kept.
                    if (previousLastCurve.EndTime > curve.StartTime) {
                        string failWord = string.Format("Cannot add a curve that's before an existing curve: " + "previous last {0} > this's start {1}",
                            previousLastCurve.EndTime, curve.StartTime);
                        Utils.Log("Curve Dropped: " + failWord, LogLevel.Warning);
                        return;
                    }
                }
                _curves.Add(curve);
            }
        }

        private void RemoveExpired() {
            // if there any valid motion curves that will start after cachedtime... 
            if(HasAnyCurrentOrFutureCurves()) {
                RemoveAllCurvesInPast();
            } else {
                RemoveAllCurvesExceptLast();
            }
            PurgePastCurvesOnDevice();
        }

        private bool HasAnyCurrentOrFutureCurves() {
            for(int i = 0; i < _curves.Count; i++) {
                // A curve counts as current until 5 ms after its end: EndTime 1000 still counts at
                // time 1005 but not at 1006.
                if (_curves[i].EndTime + 5 >= cachedTime) { // allow a small buffer to account for transmission time
                    return true;
                }
            }
            return false;
        }

        private void RemoveAllCurvesInPast() {
            int remove = 0;
            for (int i = 0; i < _curves.Count; i++) {
                if (_curves[i].EndTime + 5 < cachedTime) { // allow a small buffer to account for transmission time
                    remove++;
                }
            }
            // Removing from the front works because _curves is kept in time order, so expired
            // curves come first.
            _curves.RemoveRange(0, remove);
        }

        private void RemoveAllCurvesExceptLast() {
            if(_curves.Count > 1) {
                _curves.RemoveRange(0, _curves.Count - 1);
            }
        }

        private void PurgePastCurvesOnDevice() {
            int remove = 0;
            for (int i = 0; i < _curvesOnDevice.Count; i++) {
                if (_curvesOnDevice[i].EndTime + 5 < cachedTime) { // allow a small buffer to account for transmission time
                    remove++;
                }
            }
            // Device curves are appended in head order, so the expired ones are also at the front.
            _curvesOnDevice.RemoveRange(0, remove);
        }
    }
}
