using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Call stopwatches: a caller starts one when entering a method and marks it finished when leaving.
/// The profiler keeps the number of calls and the total time per class, object and method, and
/// writes each call at debug level.
/// </summary>
public class JCsProfiler {
    private static readonly JCsLogger log = new JCsLogger(typeof(JCsProfiler));

    private static JCsProfiler instance = null;

    private Dictionary<string, int> callCounts = new Dictionary<string, int>();
    private Dictionary<string, double> callMilliseconds = new Dictionary<string, double>();

    public static JCsProfiler Instance {
        get {
            if (instance == null) {
                instance = new JCsProfiler();
            }
            return instance;
        }
    }

    public CallStopWatch StartCallStopWatch(string className, string objectName, string methodName) {
        return new CallStopWatch(this, string.Format("{0}({1}).{2}", className, objectName, methodName));
    }

    private void CallFinished(string call, double milliseconds) {
        int count;
        double total;
        callCounts.TryGetValue(call, out count);
        callMilliseconds.TryGetValue(call, out total);
        callCounts[call] = count + 1;
        callMilliseconds[call] = total + milliseconds;
        if (log.IsDebugEnabled) {
            log.DebugFormat("{0}: {1:0.000} ms (calls: {2}, average: {3:0.000} ms)", call, milliseconds, count + 1, (total + milliseconds) / (count + 1));
        }
    }

    public class CallStopWatch {
        private readonly JCsProfiler profiler;
        private readonly string call;
        private readonly Stopwatch stopwatch;

        public CallStopWatch(JCsProfiler profiler, string call) {
            this.profiler = profiler;
            this.call = call;
            stopwatch = Stopwatch.StartNew();
        }

        /// <summary>
        /// Stops the watch and adds the call to the profiler's counts.
        /// </summary>
        public void CallIsFinished() {
            stopwatch.Stop();
            profiler.CallFinished(call, stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}
