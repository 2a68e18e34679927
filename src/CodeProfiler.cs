using System.Linq;
using System.Diagnostics;

/// <summary>
/// Static-only timing profiler keyed by a profile name. Every public entry point is
/// [Conditional("PROFILING_ENABLED")], so without that symbol the calls, and the evaluation of
/// their arguments, are removed from the caller.
/// </summary>
public class CodeProfiler
{

    /*
     * Note: get_qualified_calling_function_name() only works properly when not running in --release mode on iOS.
     * If you are having trouble using the code profiler you may be trying to name the profiling trace with the 
     * --release flag on. 
     */
    const string RESULTS_FILE_NAME = "PerformanceResults";
    const string RESULTS_FILE_SUFFIX = "/PerformanceResults.txt";
    
    /// <summary>
    /// Step between adjacent time units: each step down multiplies the value by 1000.
    /// </summary>
    const float CONTIGUOUS_METRIC_UNIT_EXPONENT = 1000f;
    /// <summary>
    /// Index order matters: format_time walks this array from seconds down, and the last entry is
    /// the floor it never goes below.
    /// </summary>
    readonly static string[] TIME_UNIT_PREFIXES = { "S", "Millis", "Micros", "Nanos" };

    /// <summary>
    /// Entries are never removed; reset_profiles only zeroes them, so every name ever traced stays
    /// in the output and the sort.
    /// </summary>
    static System.Collections.Generic.IDictionary<string, FunctionProfile> s_function_table = new System.Collections.Generic.Dictionary<string, FunctionProfile>();
    static bool s_writing_to_file = false;
    static bool s_paused = false;

    private CodeProfiler()
    {
    }

    /// <summary>
    /// This class contains the logic for profiling a particular function.
    /// </summary>
    private class FunctionProfile
    {
        /// <summary>
        /// Starts at float.MaxValue so the first recorded call always becomes the minimum; a
        /// profile with no calls prints this value as its min.
        /// </summary>
        internal float m_min_call_time = float.MaxValue;      // Shortest execution time for this function.
        internal float m_max_call_time = 0f;      // Longest execution time for this function. 
        
        internal float m_running_total_time = 0f;      // Total time spent executing this function.
        
        internal uint m_total_calls = 0;
        internal float m_start_timestamp = 0f;

        internal FunctionProfile()
        {
        }

        // calculate the average time and return the result
        internal float calculate_average_time()
        {
            float avg_call_time = 0f;
            if (m_total_calls > 0)
            {
                // Guarded because dividing by zero calls would give NaN, which would make the
                // descending sort in output_results unreliable.
                avg_call_time = m_running_total_time / m_total_calls;
            }

            return avg_call_time;
        }
        
        /// <summary>
        /// Clears out previous data.
        /// </summary>
        internal void reset()
        {
            m_start_timestamp = 0f;
            m_running_total_time = 0f;
            m_min_call_time = float.MaxValue;
            m_max_call_time = 0f;
            m_total_calls = 0;
        }
    }

    /// <summary>
    /// Restarts the profiling for the duration of the program.
    /// All elapsed time will be cleared and new traces will be allowed.
    /// </summary>
    [Conditional("PROFILING_ENABLED")]
    public static void restart()
    {
        reset_profiles();
        s_paused = false;
    }

    /// <summary>
    /// Pauses the profiling for the duration of the program.
    /// </summary>
    [Conditional("PROFILING_ENABLED")]
    public static void toggle_pause()
    {
        s_paused = !s_paused;
    }

    /// <summary>
    /// Stops the profiler from its timings.
    /// Outputs the timings to a file it creates.
    /// Resets the timings and tables.
    /// </summary>
    [Conditional("PROFILING_ENABLED")]
    public static void output_results()
    {
        // Guards against re-entry while the file is being written; there is no lock, so this is a
        // flag check only.
        if(s_writing_to_file)
        {
            return;
        }

        if(s_function_table.Count > 0)
        {
            s_writing_to_file = true;

            var list = s_function_table.ToList();
            // Descending by average time, so the slowest functions appear first in the file.
            list.Sort((x, y) => y.Value.calculate_average_time().CompareTo(x.Value.calculate_average_time()));

            // One extra slot for the header line at index 0, so profile i lands at index i.
            string[] output_data = new string[list.Count + 1];
            output_data[0] = "Timing Results (avg | min | max):\n";

            uint i = 1;
            foreach(System.Collections.Generic.KeyValuePair< string, FunctionProfile > profile in list)
            {
                float avg = profile.Value.calculate_average_time();
                
                output_data[i] = profile.Key + "\n" + 
                                 format_time( avg ) + "\n" + 
                                 format_time( profile.Value.m_min_call_time ) + "\n" + 
                                 format_time( profile.Value.m_max_call_time ) + "\n" + 
                                 "Total Calls: " +  profile.Value.m_total_calls + "\n" +
                                 "====================================================";
                i++;
            }

            string results_file_path = UnityEngine.Application.persistentDataPath + RESULTS_FILE_SUFFIX;
            if(System.IO.File.Exists(results_file_path))
            {
                // Deleting first makes each write replace the previous results rather than add to
                // them.
                System.IO.File.Delete( results_file_path );
            }

            System.IO.TextWriter tw = System.IO.File.CreateText(results_file_path);

            for( uint i2 = 0; i2 < output_data.Length; ++i2 )
            {
                tw.WriteLine( output_data[ i2 ] );
            }
            tw.Close();

            // Timings are cleared after a successful write, but the table keys remain.
            reset_profiles();
            s_writing_to_file = false;
        }

        // Profiling is paused even when there was nothing to write; restart() or toggle_pause() is
        // needed to resume.
        s_paused = true;
    }

    private static string format_time(float duration)
    {
        // round the time based on it's unit
        uint i = 0;
        float round_adjustment = 1f;
        // Scales up by 1000 until the value is at least 1 or the last unit is reached. Example:
        // 0.0042 s becomes 4.2 "Milliseconds"; 0.0000005 s becomes 500 "Nanoseconds".
        for(; ((duration * round_adjustment) < 1f) && (i < TIME_UNIT_PREFIXES.Length - 1); round_adjustment *= CONTIGUOUS_METRIC_UNIT_EXPONENT, ++i );

        return (duration * round_adjustment) + " " + TIME_UNIT_PREFIXES[ i ] + "econds";
    }

    /// <summary>
    /// Starts a performance trace for the current function.
    /// </summary>
    [Conditional("PROFILING_ENABLED")]
    public static void start_trace()
    {
        // Wraps the name lookup so the stack depth matches end_trace();
        // get_qualified_calling_function_name reads frame 2, which is the caller of this public
        // method only when called from this exact depth.
        start_trace( get_qualified_calling_function_name() );
    }

    /// <summary>
    /// Starts a performance trace for a specific profile.
    /// Note: 'start_trace()' and 'end_trace()' need to be called in pairs.
    /// When calling 'start_trace()', always make sure to call 'end_trace()' at some
    /// point in the program using the same profile.
    /// </summary>
    /// <param name="profile_name">Profile name.</param>
    [Conditional("PROFILING_ENABLED")]
    public static void start_trace(string profile_name)
    {
        if (s_paused)
            return;

        FunctionProfile profile = null;
        bool found = s_function_table.TryGetValue(profile_name, out profile);

        if(!found)
        {
            // The key is added with a null value first, and the null check below then creates the
            // profile; both paths leave exactly one non-null entry per name.
            s_function_table.Add(profile_name, profile);
        }

        if(profile == null)
        {
            profile = new FunctionProfile();
            s_function_table[profile_name] = profile;
        }

        // A second start before an end just overwrites the timestamp, so only the latest start is
        // measured.
        profile.m_start_timestamp = UnityEngine.Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Outputs the elapsed time between the start and stop calls for this functions profile.
    /// Calls need to be in pairs for accurate results.
    /// </summary>
    [Conditional("PROFILING_ENABLED")]
    public static void end_trace()
    {
        // Timestamp taken before the name lookup so the stack walk is not counted in the measured
        // time.
        float ending_time_stamp = UnityEngine.Time.realtimeSinceStartup;
        end_trace_internal( get_qualified_calling_function_name(), ending_time_stamp );
    }
    
    /// <summary>
    /// Stops a performance trace for a specific profile.
    /// Note: 'start_trace()' and 'end_trace()' need to be called in pairs.
    /// When calling 'start_trace()', always make sure to call 'end_trace()' at some
    /// point in the program using the same profile.
    /// </summary>
    /// <param name="profile_name">Profile name.</param>
    [Conditional("PROFILING_ENABLED")]
    public static void end_trace(string profile_name)
    {
        // Get the time stamp here so the call overhead doesn't 
        // affect the result of the timing.
        float ending_time_stamp = UnityEngine.Time.realtimeSinceStartup;
        end_trace_internal( profile_name, ending_time_stamp );
    }

    /// <summary>
    /// Ends the trace.
    /// </summary>
    /// <param name="profile_name">Profile name.</param>
    /// <param name="ending_time_stamp">Ending time stamp, taken at the top of the public end_trace call.</param>
    static void end_trace_internal(string profile_name, float ending_time_stamp)
    {
        if (s_paused)
            return;

        FunctionProfile profile = null;        
        if(s_function_table.TryGetValue(profile_name, out profile) && profile != null)
        {
            // Clamped at zero so a stale or reset start timestamp cannot record a negative
            // duration.
            float total_time = UnityEngine.Mathf.Max( ending_time_stamp - profile.m_start_timestamp, 0f );

            if(total_time < profile.m_min_call_time)
            {
                profile.m_min_call_time = total_time;
            }

            if(total_time > profile.m_max_call_time)
            {
                profile.m_max_call_time = total_time;
            }
            
            profile.m_running_total_time += total_time;

            // Cleared so an unmatched second end measures from zero rather than reusing the old
            // start.
            profile.m_start_timestamp = 0f;
            ++profile.m_total_calls;
        }
        else
        {
            // mismatch
            UnityEngine.Debug.LogWarning("Called end_trace() without matching start_trace() for " + profile_name + "!");
        }
    }

    /// <summary>
    /// Gets the calling function, it's owning class and returns a string containing the data.
    /// </summary>
    /// <returns>The qualified calling function name (<calling class>::<calling function>).</returns>
    private static string get_qualified_calling_function_name()
    {
        // Frame 0 is this method and frame 1 the public start_trace/end_trace, so frame 2 is the
        // code being profiled. Inlining or a changed call depth gives the wrong name.
        System.Reflection.MethodBase calling_method = (new StackTrace()).GetFrame(2).GetMethod();
        return calling_method.DeclaringType.Name + "::" + calling_method.Name;
    }

    /// <summary>
    /// Clears out all previous profiles.
    /// </summary>
    private static void reset_profiles()
    {
        foreach(System.Collections.Generic.KeyValuePair<string, FunctionProfile> next_function in s_function_table)
        {
            // Keeps the same profile objects, so references held elsewhere stay valid.
            next_function.Value.reset();
        }
    }

}
