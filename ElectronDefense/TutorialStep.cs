/*
 * Describes one tutorial step: an action the player must perform, a tower type, a set of grid
 * tiles and a popup showing the instructions. Setup highlights the tiles, Begin shows the popup,
 * and Complete marks the action done and hides the popup. The step counts as finished only when
 * the action is complete and the popup has also finished.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using NortaZo.HexGrid;

namespace TD
{
    public class TutorialStep
    {
        private TutorialAction _action;
        public TutorialAction Action
        {
            get { return _action; }
            set { _action = value; }
        }
        private HUDPopup _popup;
        public HUDPopup Popup
        {
            get { return _popup; }
            set { _popup = value; }
        }
        /// <summary>
        /// This forwards to the popup, so Popup must be assigned before it is read or set; Begin,
        /// Complete and IsFinished need Popup in the same way.
        /// </summary>
        public TimeSpan StartDelay
        {
            get { return _popup.StartDelay; }
            set { _popup.StartDelay = value; }
        }
        private TowerType _towerType;
        public TowerType TowerType
        {
            get { return _towerType; }
            set { _towerType = value; }
        }
        private List<GridTile> _tiles = new List<GridTile>();
        public List<GridTile> Tiles
        {
            get { return _tiles; }
            set { _tiles = value; }
        }
        /// <summary>
        /// AddTile puts each tile in both lists, so this list starts equal to Tiles; assigning
        /// Tiles directly does not change it.
        /// </summary>
        private List<GridTile> _remainingTiles = new List<GridTile>();
        public List<GridTile> RemainingTiles
        {
            get { return _remainingTiles; }
            private set { _remainingTiles = value; }
        }
        private bool _completeAllTiles = true;
        public bool MustCompleteAllTiles
        {
            get { return _completeAllTiles; }
            set { _completeAllTiles = value; }
        }
        private bool _completed = false;
        public bool ActionCompleted
        {
            get { return _completed; }
        }
        public bool IsFinished
        {
            // Completing the action alone is not enough; the popup's pop-out must also have
            // finished.
            get { return _completed && _popup.IsFinished; }
        }

        public TutorialStep(TutorialAction action)
        {
            _action = action;
        }

        public void AddTile(GridTile tile)
        {
            _tiles.Add(tile);
            _remainingTiles.Add(tile);
        }

        public void Setup()
        {
            foreach (GridTile tile in _tiles)
            {
                tile.Highlighted = true;
            }
        }

        public void Begin()
        {
            _popup.PopIn();
        }

        public void Complete()
        {
            _completed = true;
            _popup.PopOut();
        }
    }
}
