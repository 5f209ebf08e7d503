/*
 * Holds the creeps of a scene as children of a hierarchical scene item and lets callers loop over
 * them as Creep values with foreach. Enumeration goes through one enumerator object created with
 * the collection and reset on every GetEnumerator call, so two loops running over the same
 * collection at once share a single position. A selected creep can be stored and is cleared on
 * disposal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NortaZo.Core;

namespace TD
{
    public class CreepCollection : HierarchicalSceneItem, IEnumerable<Creep>
    {
        private class CreepCollectionEnumerator : IEnumerator<Creep>
        {
            private CreepCollection _creepCollection;

            private int _index;

            public Creep Current
            {
                get
                {
                    // Children that are not Creep come back as null through the 'as' cast.
                    return _creepCollection._children[_index] as Creep;
                }
            }
            public CreepCollectionEnumerator(CreepCollection creepCollection)
            {
                _creepCollection = creepCollection;

                Reset();
            }

            /// <summary>
            /// Starting from -1, the first call moves to index 0; Count is read on each call, so
            /// children added or removed mid-loop change where it stops.
            /// </summary>
            public bool MoveNext()
            {
                _index++;
                if (_index >= _creepCollection.Count)
                {
                    return false;
                }
                
                return true;
            }

            public void Reset()
            {
                _index = -1;
            }

            public void Dispose()
            {
            }

            object IEnumerator.Current
            {
                get
                {
                    return _creepCollection._children[_index];
                }
            }
        }

        private CreepCollectionEnumerator _enumerator;

        public int Count
        {
            get
            {
                return _children.Count;
            }
        }

        private Creep _selectedCreep;
        public Creep SelectedCreep
        {
            get
            {
                return _selectedCreep;
            }
            set
            {
                _selectedCreep = value;
            }
        }

        public CreepCollection(int count)
            : base(TDGame.Instance.Camera)
        {
            // Reserves twice the expected count, for example 100 slots for 50 creeps.
            _children.Capacity = count * 2;
            _enumerator = new CreepCollectionEnumerator(this);
        }

        public CreepCollection()
            : base(TDGame.Instance.Camera)
        {
            _enumerator = new CreepCollectionEnumerator(this);
        }

        protected override void Dispose(bool all)
        {
            if (!_isDisposed)
            {
                if (_selectedCreep != null)
                {
                    _selectedCreep = null;
                }
            }
            // The selected reference is dropped before the base class disposes the children.
            base.Dispose(all);
            _isDisposed = true;
        }

        public IEnumerator<Creep> GetEnumerator()
        {
            _enumerator.Reset();
            return _enumerator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            _enumerator.Reset();
            return _enumerator;
        }
    }

}
