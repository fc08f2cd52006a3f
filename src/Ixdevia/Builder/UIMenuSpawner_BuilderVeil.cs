/*
 * Keeps a veil behind the topmost open modal by tracking modal spawn and despawn events. The veil
 * shows when the first modal arrives and moves just below each later one. As modals close, it
 * drops below the newest remaining one or returns to its original sibling slot, and it hides when
 * none remain.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace Ixdevia.Builder
{
    public class UIMenuSpawner_BuilderVeil: BaseMenuSpawnerBuilder
    {
        /// <summary>
        /// Holds each spawner at most once, in spawn order; the last entry is treated as the
        /// topmost modal.
        /// </summary>
        private List<BaseMenuSpawnerBuilder> activeModalSpawners = new List<BaseMenuSpawnerBuilder>();

        private int startingIndex;

        protected override void Awake()
        {
            base.Awake();

            // Captured after base.Awake so the veil can later return to its original place among
            // its siblings.
            startingIndex = transform.GetSiblingIndex();

            Event_ModalSpawned.onEvent_ModalSpawned += OnModalSpawned;
            Event_ModalDespawned.onEvent_ModalDespawned += OnModalDespawned;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            Event_ModalSpawned.onEvent_ModalSpawned -= OnModalSpawned;
            Event_ModalDespawned.onEvent_ModalDespawned -= OnModalDespawned;
        }

        private void OnModalDespawned(Event_ModalDespawnedArguments args)
        {
            if (activeModalSpawners.Contains(args.modalSpawner))
            {
                activeModalSpawners.Remove(args.modalSpawner);
            }

            // Example: with A, B and C open and C closing, two remain and the veil moves just
            // below B. When B then closes, only A remains, so the veil returns to startingIndex,
            // where it also sat while A alone was open.
            if (activeModalSpawners.Count > 1)
            {
                transform.SetSiblingIndex(activeModalSpawners[activeModalSpawners.Count-1].transform.GetSiblingIndex()-1);
            }
            else
            {
                transform.SetSiblingIndex(startingIndex);
            }

            // Hiding comes after the sibling reset, so the hidden veil is back in its original
            // slot; a despawn of an untracked spawner still repositions and may hide it.
            if (activeModalSpawners.Count == 0)
            {
                Hide();
            }
        }

        private void OnModalSpawned(Event_ModalSpawnedArguments args)
        {
            if (!activeModalSpawners.Contains(args.modalSpawner))
            {
                activeModalSpawners.Add(args.modalSpawner);
            }

            // The first modal only shows the veil, leaving it at its starting slot.
            if (activeModalSpawners.Count == 1)
            {
                Show();
            }
            else
            {
                // Index minus one puts the veil just before the new modal in sibling order, and
                // later siblings draw on top. Example: veil at 2 and modal at 5 moves the veil to
                // 4, leaving the modal at 5 above it.
                transform.SetSiblingIndex(args.modalSpawner.transform.GetSiblingIndex() - 1);
            }
        }

        protected override void InitialClear()
        {
            // Skips the base clear when the veil is already shown.
            if (IsShown)
            {
                return;
            }
            base.InitialClear();
        }
    }
}
