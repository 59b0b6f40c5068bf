/*
 * Two thread-pool tasks take turns at a shared critical section, each signalling intent through
 * its own flag and backing off while the other's flag is set. Each pass of a task's loop "fishes"
 * (sleeps), raises its flag, yields until the other flag reads 0, then enters. Inside, it
 * increments a shared counter and checks it for overlap, sleeps, decrements, and clears its flag.
 * Main starts both tasks and waits for them.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
namespace MutualExclusion4
{
    class Program
    {
        /// <summary>
        /// One instance, seeded with the id of the thread that runs the static initializer, is
        /// shared by both tasks.
        /// </summary>
        private static Random rand = new Random(Thread.CurrentThread.ManagedThreadId);
        /// <summary>
        /// Bounds for every sleep; with both at 0, rand.Next(0, 0) returns 0, so each
        /// Thread.Sleep(0) only gives up the rest of the time slice.
        /// </summary>
        private static int minSleep = 0;
        private static int maxSleep = 0;
        /// <summary>
        /// Incremented on entry and decremented on exit, so a value above 1 means both eskimos are
        /// inside at once.
        /// </summary>
        private static int criticalSectionCount = 0;
        /// <summary>
        /// A flag of 1 means that eskimo wants or holds the section; each task writes only its own
        /// flag and reads the other's.
        /// </summary>
        private static int E1IsInCriticalSection = 0;
        private static int E2IsInCriticalSection = 0;
        private static void Eskimo1(int iterations)
        {
            for (int i = 0; i < iterations; i++)
            {
                Console.WriteLine($"{criticalSectionCount}: Eskimo 1 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 has finished fishing");
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 is going to the critical section");
               
                // The flag is raised before the other flag is checked, and the sleep in between
                // widens the window where both are raised.
                E1IsInCriticalSection = 1;
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                // Lowering the flag during the wait lets the other eskimo proceed; the loop ends
                // only when the other flag reads 0 after this one is raised again.
                while (E2IsInCriticalSection != 0)
                {
                    E1IsInCriticalSection = 0;
                    Console.WriteLine("E1: I give up for a moment...");
                    Thread.Sleep(rand.Next(minSleep, maxSleep));
                    E1IsInCriticalSection = 1;
                }
                // The prefix increment runs before printing, so the printed number includes this
                // eskimo.
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 1 is in the critical section");
                // When the count exceeds 1, this task undoes its increment and flag and returns,
                // skipping its remaining iterations; the console stays red for all later output.
                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");
                    E1IsInCriticalSection = 0;
                    return;
                }
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");
                // Clearing the flag last is what lets the other eskimo's wait loop exit.
                E1IsInCriticalSection = 0;

            }

        }
        /// <summary>
        /// Same steps as Eskimo1, with the roles of the two flags swapped.
        /// </summary>
        private static void Eskimo2(int iterations)
        {
            for (int i = 0; i < iterations; i++)
            {

                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has finished fishing");
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 is goint to the critical section");
                
                //Set flag to 1.
                E2IsInCriticalSection = 1;
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                
                
                //While the other process flag is 1.
                while (E1IsInCriticalSection != 0)
                {
                    //Set your flag to 0. 
                    E2IsInCriticalSection = 0;
                    Console.WriteLine("E2: I give up for a moment...");
                    //Sleeps here
                    Thread.Sleep(rand.Next(minSleep, maxSleep));
                    
                    //Set your flag to 1.
                    E2IsInCriticalSection = 1;
                }
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 2 is in the critical section");
                if (criticalSectionCount > 1)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("OMG! We have collision!!!");
                    Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");
                    E2IsInCriticalSection = 0;
                    return;
                }
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");
                E2IsInCriticalSection = 0;
                
            }
        }
        static void Main(string[] args)
        {
            var iterations = 100;
            // Both tasks get the same count of 100 iterations.
            var t1 = Task.Factory.StartNew(() => Eskimo1(iterations));
            var t2 = Task.Factory.StartNew(() => Eskimo2(iterations));
            // A task that returned early completes sooner, so Main then waits only for the other.
            t1.Wait();
            t2.Wait();
        }
    }
}
