/*
 * A closed date interval, kept in UTC, with tests for whether a moment or another range lies
 * inside it, and for overlap.
 */
using System;

namespace SydeLix.MultiFamily.Commons
{
    public interface IRange<T>
    {
        T Start { get; }
        T End { get; }
        bool Includes(T value);
        bool Includes(IRange<T> range);
    }

    public class DateRange : IRange<DateTime>
    {
        /// <summary>
        /// Both ends are converted to UTC. Nothing checks that start comes before end.
        /// </summary>
        public DateRange(DateTime start, DateTime end)
        {
            Start = start.ToUniversalTime();
            End = end.ToUniversalTime();
        }

        public DateTime Start { get; private set; }

        public DateTime End { get; private set; }

        public bool Includes(DateTime value)
        {
            var dt = value.ToUniversalTime();

            return Start <= dt && dt <= End;
        }

        /// <summary>
        /// The other range's ends are compared as stored, with no UTC conversion. Both ends count
        /// as inside.
        /// </summary>
        public bool Includes(IRange<DateTime> other)
        {
            return Start <= other.Start && other.End <= End;
        }

        /// <summary>
        /// True when the other range encloses this one, lies within it, or crosses its start or its
        /// end. For this 10:00–12:00 and other 11:00–13:00, only the last branch matches. For other
        /// 08:00–10:00, every branch fails, so ranges that only touch do not collide.
        /// </summary>
        public bool Collision(IRange<DateTime> other)
        {
            bool IsCollision = false;
            if (other.Start < Start && other.End > End)
            {
                IsCollision = true;
            }
            else if (other.Start >= Start && other.End <= End)
            {
                IsCollision = true;
            }
            else if (other.Start < Start && (other.End > Start))
            {
                IsCollision = true;
            }
            else if (other.End > End && other.Start < End)
            {
                IsCollision = true;
            }
            return IsCollision;
        }
    }
}
