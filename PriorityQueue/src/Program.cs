/*
 * Drives PriorityQueue<T> from the console: a min-heap of ints using IComparable, max-heaps built
 * by reversing the comparison, Dequeue failing on an empty queue, removal by position, and
 * heapifying an array. Each block drains its queue with Dequeue, which prints values in priority
 * order.
 */
using System;
using System.Collections.Generic;

namespace PriorityQueue
{
    class Program
    {
        /// <summary>
        /// The "Empty Dequeue" block prints the queue's refusal of each Dequeue on an empty queue.
        /// </summary>
        static void Main( string[] args )
        {
            //----------------------------------------
            //  Simple Test-Cases
            //----------------------------------------
            // Min-Heap with default comparer
            PriorityQueue<int> a = new PriorityQueue<int>();
            a.Enqueue( 5 );
            a.Enqueue( 7 );
            a.Enqueue( 45 );
            a.Enqueue( 9 );
            a.Enqueue( 52 );
            a.Enqueue( 1 );
            // The default comparer keeps the smallest value at the root, so this prints 1, 5, 7,
            // 9, 45, 52.
            while ( a.Count > 0 )
                Console.Write( string.Format( "{0}, ", a.Dequeue() ) );
            Console.WriteLine();

            // Max-Heap with custom comparer
            PriorityQueue<double> b = new PriorityQueue<double>( ( x, y ) => y.CompareTo( x ) );
            b.Enqueue( 30 );
            b.Enqueue( 50 );
            b.Enqueue( 40 );
            b.Enqueue( 70 );
            b.Dequeue();
            b.Enqueue( 90 );
            b.Enqueue( 10 );
            b.Enqueue( 20 );
            b.Enqueue( 60 );
            b.Dequeue();
            b.Dequeue();
            b.Enqueue( 80 );
            // 70, 90 and 60 have already left as maxima, so the drain prints 80, 50, 40, 30, 20,
            // 10.
            while ( b.Count > 0 )
                Console.Write( string.Format( "{0}, ", b.Dequeue() ) );
            Console.WriteLine();

            // Empty Dequeue
            PriorityQueue<int> c = new PriorityQueue<int>();
            // Dequeue on an empty queue throws; the message is printed in place of a value.
            try
            {
                // Dequeue throws before Write runs, so only the message is printed; the second try
                // below fails the same way once the single 5 is gone.
                Console.Write( string.Format( "{0}, ", c.Dequeue() ) );
            }
            catch ( InvalidOperationException e )
            {
                Console.Write( e.Message + " " );
            }
            c.Enqueue( 5 );
            Console.Write( string.Format( "{0}, ", c.Dequeue() ) );
            try
            {
                Console.Write( string.Format( "{0}, ", c.Dequeue() ) );
            }
            catch ( InvalidOperationException e )
            {
                Console.Write( e.Message + " " );
            }
            Console.WriteLine();

            // Removing Total
            PriorityQueue<int> h = new PriorityQueue<int>( ( i, j ) => j.CompareTo( i ) );
            h.Enqueue( 20 );
            h.Enqueue( 17 );
            h.Enqueue( 8 );
            h.Enqueue( 11 );
            h.Enqueue( 14 );
            h.Enqueue( 7 );
            h.Enqueue( 3 );
            h.Enqueue( 5 );
            h.Enqueue( 11 );
            h.Enqueue( 5 );
            h.Enqueue( 9 );
            // Index 1 is a heap position, not insertion order: the tree is 20, 17, 8, 11, 14, 7,
            // 3, 5, 11, 5, 9, so 17 is removed.
            h.RemoveAt( 1 );
            while ( h.Count > 0 )
                Console.Write( string.Format( "{0}, ", h.Dequeue() ) );
            Console.WriteLine();

            // Initializing from a collection
            int[] array = { 7, 5, 3, 11, 14, 8, 20, 17 };
            PriorityQueue<int> d = new PriorityQueue<int>( ( i, j ) => j.CompareTo( i ), array );
            // Enumeration yields the heapified list order, 20, 17, 8, 11, 14, 7, 3, 5, not sorted
            // order.
            foreach ( int item in d )
                Console.Write( string.Format( "{0}, ", item ) );
            Console.WriteLine();
            // Only dequeuing sorts: 20, 17, 14, 11, 8, 7, 5, 3.
            while ( d.Count > 0 )
                Console.Write( string.Format( "{0}, ", d.Dequeue() ) );
            Console.WriteLine();
        }
    }
}
