/*
 * Thread-safe first-in-first-out buffer of strings: every operation locks the inner Queue's
 * SyncRoot, so threads can share one instance.
 */
using System.Collections.Generic;
using System.Collections;

namespace wsprlinux
{
    public class queue
    {
        Queue myQ = new Queue();
        //-----------------------------------------------
        public void Add(string s)
        {
            lock (myQ.SyncRoot)
            {
                myQ.Enqueue(s);
            }
        }
        //-----------------------------------------------
        public string Get()
        {
            string s;
            lock (myQ.SyncRoot)
            {
                // Dequeue throws on an empty queue. Count() followed by Get() takes the lock
                // twice, so another consumer can empty the queue in between.
                s = (string)myQ.Dequeue();
            }
            return s;
        }
        //-----------------------------------------------
        public int Count()
        {
            int c;
            lock (myQ.SyncRoot)
            {
                c = myQ.Count;
            }
            return c;
        }
        //-----------------------------------------------
        public void Clear()
        {
            lock (myQ.SyncRoot)
            {
                myQ.Clear();
            }
        }
    }
}
