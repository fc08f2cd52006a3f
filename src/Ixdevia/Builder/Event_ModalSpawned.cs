/*
 * Static event cast by BaseMenuBuilder.Show when the owning spawner is modal. Handlers on
 * onEvent_ModalSpawned are called synchronously with that spawner, and the call is skipped when
 * none are attached.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_ModalSpawned
    {
        public static Action<Event_ModalSpawnedArguments> onEvent_ModalSpawned;

        public static void CastEvent(Event_ModalSpawnedArguments arguments)
        {
            onEvent_ModalSpawned?.Invoke(arguments);
        }
    }

    public class Event_ModalSpawnedArguments
    {
        public BaseMenuSpawnerBuilder modalSpawner { get; private set; }

        public Event_ModalSpawnedArguments(BaseMenuSpawnerBuilder modalSpawner)
        {
            this.modalSpawner = modalSpawner;
        }
    }
}
