using System;
using System.Threading;
using System.Threading.Tasks;

namespace MutualExclusion1
{
    /// <summary>
    /// Two workers share the static fields below, and WhoseTurn alone decides who may enter. So
    /// entries strictly alternate 1, 2, 1, 2, starting with Eskimo 1.
    /// </summary>
    class Program
    {
        //Initialize a random number generator seeded with the current thread's id
        static Random rand = new Random(Thread.CurrentThread.ManagedThreadId);
        //Set minimum and maximum values to the amount of time that an Eskimo sleeps
        static int minSleep = 500;
        /// <summary>
        /// Random.Next excludes its upper bound, so every sleep lasts 500 to 999 ms.
        /// </summary>
        static int maxSleep = 1000;
        //Track the number of times that the Eskimos have been in the critical section
        //This just informs us of what thread printed something to the console and not which one was actually in the critical section
        static int criticalSectionCount = 0;
        //This is the shared memory that the Eskimos will compete to set
        static volatile int WhoseTurn = 1;
        /// <summary>
        /// Only this method sets WhoseTurn to 2. Eskimo 2 cannot enter until this has finished one
        /// full pass.
        /// </summary>
        private static void Eskimo1(int iterations)
        {
            //Eskimo 1 will loop a number of time equal to the number passed into the iterations
            for (var i = 0; i < iterations; i++)
            {
                //First, the section outside the critical section
                Console.WriteLine($"{criticalSectionCount}: Eskimo 1 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 has finished fishing");

                //Second, the line up section
                Console.WriteLine($"{criticalSectionCount}:Eskimo 1 is going to the critical section");

                //This is the spin lock; we will allow the Eskimo to enter the critical section
                //When WhoseTurn is set to this Eskimos identifier.
                //the Eskimo will spin until WhoseTurn is set to Eskimos 1s identifier (1).
                while (WhoseTurn != 1)
                {
                    //Essentially do nothing
                }

                //Now, the critical section
                //We want to output that we are in the section and read whose turn it is to validate
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 1 is in the critical section");

                //To test for collision, we output if we are the second Eskimo to enter our critical section and print a message that there has been a critical section problem
                if (criticalSectionCount > 1)
                {
                    //We are going to color the output RED so we can easily identify the error
                    Console.ForegroundColor = ConsoleColor.Red;
                    // A count above 1 means the other Eskimo incremented and has not yet
                    // decremented, so both are inside.
                    Console.WriteLine($"OMG! We have collision!!!");
                    //Reset the console color back to the original
                    Console.ResetColor();
                }

                //Sleep to induce possibility of collision
                Thread.Sleep(rand.Next(minSleep, maxSleep));

                //Leave the critical section
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 1 is out of the critical section");

                //We were the last Eskimo to hold the lock and want to be sure that Eskimo 2 get a chance to claim it
                WhoseTurn = 2;


            }
        }

        /// <summary>
        /// Both loops must run the same number of iterations. If this one stopped early, Eskimo 1
        /// would spin forever waiting for a turn that never comes back.
        /// </summary>
        private static void Eskimo2(int iterations)
        {
            //Eskimo 2 will loop a number of time equal to the number passed into the iterations
            for (var i = 0; i < iterations; i++)
            {
                //First, fish outside the critical section
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has gone fishing");
                Thread.Sleep(rand.Next(minSleep, maxSleep));
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 has finished fishing");

                //Line up to the critical section
                Console.WriteLine($"{criticalSectionCount}:Eskimo 2 is goint to the critical section");

                //This will spin until the WhoseTurn is set to Eskimo 2's identifier
                while (WhoseTurn != 2)
                {
                    //Again, essentially do nothing
                }

                //in the critical section
                Console.WriteLine($"{++criticalSectionCount}:Eskimo 2 is in the critical section");

                //Test for a collision at the beginning of our critical section
                if (criticalSectionCount > 1)
                {
                    //We are going to color the output RED so we can easily identify the error
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"OMG! We have collision!!!");
                    //Reset the console color back to the original
                    Console.ResetColor();
                }

                //Sleep to induce possibility of collision
                Thread.Sleep(rand.Next(minSleep, maxSleep));

                //Leave the critical section
                Console.WriteLine($"{--criticalSectionCount}:Eskimo 2 out of the critical section");

                //Set the WhoseTurn to Eskimo 1's identifier to yield the section
                WhoseTurn = 1;


            }
        }
        /// <summary>
        /// Twenty entries happen in all, ten per Eskimo, so the counter should return to 0 at the
        /// end.
        /// </summary>
        static void Main(string[] args)
        {
            //Create the instance of Eskimo 1 and 2
            //Pass into them 10 as the iteration
            //This means the critical section will cycle 10 times for each Eskimo
            var iterations = 10;
            // The lambda captures iterations, so both workers get the same count.
            Task t1 = Task.Factory.StartNew(() => Eskimo1(iterations));
            Task t2 = Task.Factory.StartNew(() => Eskimo2(iterations));

            // Main must not return before both workers finish. Any exception from a worker
            // surfaces here as an AggregateException.
            t1.Wait();
            t2.Wait();
        }
    }
}
