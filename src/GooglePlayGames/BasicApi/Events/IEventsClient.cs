using System;
using System.Collections.Generic;
using UnityEngine;

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>
    /// Provides supporting for Events in Google Play Games
    /// </summary>
    public interface IEventsClient
    {
        /// <summary>
        /// Asynchronously retrieves all events for the current player.
        /// </summary>
        /// <param name="source">The source to retrieve from</param>
        /// <param name="callback">The callback that returns a response code and
        /// all events.</param>
        void FetchAllEvents(DataSource source, Action<ResponseStatus, List<IEvent>> callback);

        /// <summary>
        /// Asynchronously retrieves the event with the specified id.
        /// </summary>
        /// <param name="source">The source to retrieve from</param>
        /// <param name="eventId">the event Id to retrieve</param>
        /// <param name="callback">The callback that returns a response code and
        /// the specified event.
        /// </param>
        void FetchEvent(DataSource source, string eventId,
            Action<ResponseStatus, IEvent> callback);

        /// <summary>
        /// Increment the specified event.
        /// </summary>
        /// <param name="eventId">The event identifier to increment</param>
        /// <param name="stepsToIncrement">The number of steps to increment by.</param>
        void IncrementEvent(string eventId, uint stepsToIncrement);
    }

    /// <summary>
    /// Event visibilty.
    /// Hidden - The event does not show up in the list returned by the server.
    /// Revealed - The event shows up in the list returned by the server.
    /// </summary>
    public enum EventVisibility
    {
        /// <summary>
        /// There is no zero member, so an unset EventVisibility field holds 0 and matches neither
        /// Hidden nor Revealed; a switch over it falls through to its default branch for that case.
        /// </summary>
        Hidden = 1,
        /// <summary>
        /// Because 1 and 2 are explicit, a visibility stored as a number keeps its meaning if
        /// members are reordered.
        /// </summary>
        Revealed = 2
    }
}
