using UnityEngine;
using System.Diagnostics;
using RenleRia;
using RenleRia.Utility;

namespace RenleRia.Net
{
    //*************************************************************************
    //*************************************************************************
    public class GCEditorSpeedTest
    {
        protected const double KILO_DIVISOR 	= 1.0 / 1024.0;
        protected const double MILLI_DIVISOR	= 1.0 / 1000.0;
        protected const string SPEED_TEST_DONE  = "speedTestDone";
        /// <summary>
        /// -1 is reported to listeners when the test fails.
        /// </summary>
        protected const double SPEED_FAILED		= -1f;
        protected const double BITS_MULTI		= 8f;
        
        protected GCHttpCall m_call = null;
        protected Stopwatch m_timer = new Stopwatch();
        protected double m_results = SPEED_FAILED;

        static protected GCEditorSpeedTest s_speed_test = null;
        
        //*********************************************************************
        ///
        /// \brief Start running the sort-of speed-test.
        ///
        /// \param url The url that is downloaded for the test.
        ///
        /// \param max_time The maximum timeout for the test.
        protected void start(string url, int max_time)
        {
            // The same handler takes both success and failure, and it checks Error itself.
            m_call = new GCHttpCall(url, HttpMethods.GET, null);
            m_call.Timeout = max_time;
            m_call.add_success_listener(speed_test_handler);
            m_call.add_failure_listener(speed_test_handler);
            m_timer.Start();
            m_call.connect();
        }
        
        //*********************************************************************
        ///
        /// \brief Handle the result of the test
        ///
        /// \param the_call The actual instance of the GCHttpCall object
        protected void speed_test_handler(GCHttpCall the_call)
        {
            m_timer.Stop();
            if (the_call.Error != null)
            {
                // check first if it's a 599 error
                if (the_call.ResponseStatus != 599)
                {
                    m_results = SPEED_FAILED;
                    Manager.Instance.add_callback(do_enqueue_operation);
                    return;
                }
            }
            
            double ms = m_timer.ElapsedMilliseconds;
            
            // Number of kilobytes
            m_results = the_call.ResponseData == null ? SPEED_FAILED : the_call.ResponseData.Length;
            
            if (m_results > 0)
            {
                // Kilobytes per second times 8 gives kilobits per second. For example, 102400
                // bytes in 2000 ms is 100 KB / 2 s = 50 KB/s, or 400 kbit/s.
                m_results = (m_results * KILO_DIVISOR) / (ms * MILLI_DIVISOR);
                m_results *= BITS_MULTI;
            }
            // The broadcast is queued to run through Manager's callback mechanism instead of from
            // inside this handler.
            Manager.Instance.add_callback(do_enqueue_operation);
        }

        //*********************************************************************
        /// 
        /// \brief we have to enqueue the operation and KVOCentral
        /// to the main thread in order to make it happen.
        protected void do_enqueue_operation()
        {
            KVOCentral.broadcast_message(Manager.Instance.AttachedGameObject, SPEED_TEST_DONE, m_results);
            // Cleared only after the result is broadcast, so a new test can start only once the
            // previous one is done.
            s_speed_test = null;
        }
        
        //*********************************************************************
        ///
        /// \brief Starts the Speed Test
        ///
        /// \param url The url that is downloaded for the test.
        ///
        /// \param max_time The maximum timeout for the test.
        static public void start_speed_test(string url, int max_time)
        {
            // Only one test runs at a time; calls during a running test are ignored.
            if (s_speed_test != null)
                return;
            
            s_speed_test = new GCEditorSpeedTest();
            s_speed_test.start(url, max_time);
        }
    }
}
