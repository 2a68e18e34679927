/*
 * Collects performance figures in static fields for debug builds. Each frame it samples heap
 * memory at a set interval and counts frames per second, keeping a running average of the last ten
 * readings. Static helpers time named sections of code by real time and add up a total for each
 * name. get_metrics_data formats the latest figures as text. In builds that are not debug builds,
 * the object destroys itself at Start and the timer helpers return at once.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GCProfilerScript : MonoBehaviour 
{
    /// <summary>
    /// Window size for s_avg_fps: the last ten one-second readings.
    /// </summary>
    private const int NUMBER_OF_SAVED_FPS_COUNTS_TO_AVERAGE_FROM = 10;

    [SerializeField]
    private bool m_memory_profiling_enabled;

    [SerializeField]
    private float m_memory_query_time = 10.0f; //how often to check memory usage in seconds

    /// <summary>
    /// Memory figures are in millions of bytes. All profiler state is static, so every instance
    /// shares it and it persists across scene loads.
    /// </summary>
    private static float s_current_memory_query_elapsed_time = 0.0f;
    private static double s_current_memory_usage     = 0.0;                    
    private static double s_previous_memory_usage    = 0.0;                    
    private static double s_highest_memory_usage      = 0.0;                    
    private static double s_change_in_memory         = 0.0;

    private static int s_fps                    = 0;                           
    private static int s_avg_fps                = 0;
    private static int s_delta_fps              = 0;
    /// <summary>
    /// Starts high so that the first reading becomes the lowest.
    /// </summary>
    private static int s_lowest_fps             = 10000;                         
    private static int s_highest_fps            = 0;                             

    //used internally
    private static int s_frame_count            = 0;
    private static float s_frame_rate_timer     = 0.0f; 
    private static List<int> s_recent_frame_rates = new List<int>();

    /// <summary>
    /// Start times keyed by timer name, taken from Time.realtimeSinceStartup; end_timer or
    /// clear_timers removes them.
    /// </summary>
    private static Dictionary<string, float> s_running_timers = new Dictionary<string, float>();
    /// <summary>
    /// Seconds summed across every finished run of each timer name.
    /// </summary>
    private static Dictionary<string, float> s_total_times_per_timer = new Dictionary<string, float>();


    //-------------------------

    //function definitions
    private void Start()
    {
        // Outside debug builds the profiler object destroys itself; in debug builds it survives
        // scene loads.
        if (!Debug.isDebugBuild)
        {
            Destroy(gameObject);
        }
        else
        {
            DontDestroyOnLoad(gameObject);
        }
    }

    private void Update()
    {
        update_memory_usage();
        update_fps();
    }

    private void update_memory_usage()
    {
        if (!m_memory_profiling_enabled) return;

        // Time adds up each frame; when it reaches the interval, one sample is taken and the timer
        // restarts at 0, dropping any overshoot.
        s_current_memory_query_elapsed_time += Time.deltaTime;
        if (s_current_memory_query_elapsed_time >= m_memory_query_time)
        {
            s_previous_memory_usage = s_current_memory_usage;
            // usedHeapSize is in bytes, so 52,000,000 bytes becomes 52.0.
            s_current_memory_usage = Profiler.usedHeapSize * 0.000001;
            s_change_in_memory = s_current_memory_usage - s_previous_memory_usage;
            s_highest_memory_usage = Mathf.Max((float)s_current_memory_usage, (float)s_highest_memory_usage);
            s_current_memory_query_elapsed_time = 0.0f;
        }
    }

    private void update_fps()
    {
        // Frames are counted until at least one second has passed, so s_fps is the frame count for
        // that window, which can run a little past one second.
        ++s_frame_count;
        s_frame_rate_timer += Time.deltaTime;
        //calculate only when 1 second has passed
        if (s_frame_rate_timer >= 1f)
        {
            // Size of the change from the previous reading, so 60 followed by 57 gives 3.
            s_delta_fps = System.Math.Abs(s_fps - s_frame_count);
            s_fps = s_frame_count;
            s_frame_count = 0;

            s_recent_frame_rates.Add(s_fps);
            // Once there are eleven readings the oldest is dropped, which keeps ten.
            if (s_recent_frame_rates.Count > NUMBER_OF_SAVED_FPS_COUNTS_TO_AVERAGE_FROM)
            {
                s_recent_frame_rates.RemoveAt(0);
            }
            int sum = 0;
            for (int i = 0; i < s_recent_frame_rates.Count; ++i)
            {
                sum += s_recent_frame_rates[i]; 
            }
            // Integer division truncates, so readings of 60, 59 and 58 average 177 / 3 = 59.
            s_avg_fps = sum / s_recent_frame_rates.Count;

            s_highest_fps = Mathf.Max(s_highest_fps, s_fps);
            s_lowest_fps = Mathf.Min(s_lowest_fps, s_fps);
            s_frame_rate_timer = 0f;
        }
    }

    /// <summary>
    /// Records a start time only if the name is not already running, so a second call keeps the
    /// first start time.
    /// </summary>
    public static void start_timer(string timer_name, string log = null)
    {
        if (!Debug.isDebugBuild)
            return;

        if (!s_running_timers.ContainsKey(timer_name))
        {
            s_running_timers.Add(timer_name, Time.realtimeSinceStartup);
        }
    }

    public static void check_timer_current_time(string timer_name, string log = null)
    {
        if (!Debug.isDebugBuild)
            return;

        if (s_running_timers.Count < 1) return;

        float timer_start_time = 0.0f;
        if (s_running_timers.TryGetValue(timer_name, out timer_start_time))
        {
            float total_time = Time.realtimeSinceStartup - timer_start_time;
        }
    }

    public static void end_timer(string timer_name, string log = null)
    {
        if (!Debug.isDebugBuild)
            return;

        if (s_running_timers.Count < 1) return;

        float timer_start_time = 0.0f;
        // An unknown name does nothing. A known one is stopped and its elapsed seconds are added
        // to that name's total, so runs of 0.2 and 0.3 seconds total 0.5.
        if (s_running_timers.TryGetValue(timer_name, out timer_start_time))
        {
            float time = Time.realtimeSinceStartup - timer_start_time;
            float total_time_in_timer = time;
            s_running_timers.Remove(timer_name);

            if (s_total_times_per_timer.ContainsKey(timer_name))
            {
                total_time_in_timer = s_total_times_per_timer[timer_name];
                s_total_times_per_timer[timer_name] = total_time_in_timer += time;
            }
            else
            {
                s_total_times_per_timer.Add(timer_name, time);
            }
        }
    }

    /// <summary>
    /// An empty name stops every running timer; accumulated totals are kept either way.
    /// </summary>
    public static void clear_timers(string timer_name = "", string log = null)
    {
        if (!Debug.isDebugBuild)
            return;

        if (s_running_timers == null) return;

        if (string.IsNullOrEmpty(timer_name))
        {
            s_running_timers.Clear();
        }
        else
        {
            s_running_timers.Remove(timer_name);
        }
    }

    /// <summary>
    /// Formats the latest memory, FPS and network figures as lines of text; s_avg_fps is not
    /// included and is read through get_average_fps instead.
    /// </summary>
    public static StringBuilder get_metrics_data()
    {
        StringBuilder builder = new StringBuilder();
        builder.Append("Current Memory Usage: " + s_current_memory_usage.ToString() + " MB.\n" +
                       "Change in Memory:     " + s_change_in_memory.ToString() + " MB.\n" + 
                       "Highest Memory Usage: " + s_highest_memory_usage.ToString() + "MB.\n");
        builder.Append("Current FPS:          " + s_fps.ToString() + ".\n" +
                       "Change in FPS:        " + s_delta_fps.ToString() + ".\n" +
                       "Highest FPS:          " + s_highest_fps.ToString() + ".\n" +
                       "Lowest FPS:           " + s_lowest_fps.ToString() + " .\n");
        builder.Append("Network Connectivity: " + NetworkStateManager.isConnected.ToString() + ".\n");

        return builder;
    }

    public static int get_average_fps()
    {
        return s_avg_fps;
    }
}
