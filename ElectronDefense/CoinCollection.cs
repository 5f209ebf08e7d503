/*
 * Exposes the children of a HierarchicalSceneItem, built with the game's camera, as a read-only
 * list of Coin. Count and the indexer read _children directly, and enumeration walks it by index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NortaZo.Core;

namespace TD
{
    public class CoinCollection : HierarchicalSceneItem, IEnumerable<Coin>
    {
        public int Count
        {
            get
            {
                return _children.Count;
            }
        }

        public Coin this[int index]
        {
            get
            {
                // The as cast gives null for a child that is not a Coin, instead of throwing.
                return _children[index] as Coin;
            }
        }

        public CoinCollection()
            : base(TDGame.Instance.Camera)
        {
        }

        public IEnumerator<Coin> GetEnumerator()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                yield return _children[i] as Coin;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
