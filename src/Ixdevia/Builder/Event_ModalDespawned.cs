/*
 * Static event cast by BaseMenuBuilder.Hide when the menu's owning spawner is modal. Handlers on
 * onEvent_ModalDespawned receive that spawner and are called synchronously; nothing happens when
 * none are attached.
 */
using System;
using UnityEngine;

namespace Ixdevia.Builder
{
    public static class Event_ModalDespawned
    {
        public static Action<Event_ModalDespawnedArguments> onEvent_ModalDespawned;

        public static void CastEvent(Event_ModalDespawnedArguments arguments)
        {
            onEvent_ModalDespawned?.Invoke(arguments);
        }
    }

    public class Event_ModalDespawnedArguments
    {
        public BaseMenuSpawnerBuilder modalSpawner { get; private set; }

        public Event_ModalDespawnedArguments(BaseMenuSpawnerBuilder modalSpawner)
        {
            this.modalSpawner = modalSpawner;
        }
    }
}
