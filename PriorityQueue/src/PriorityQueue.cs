using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PriorityQueue
{
    // A basic but functional priority queue in it's most pure form, consisting of an ordered binary tree that is build, based on the array of elements.
    public class PriorityQueue<T>
        : IEnumerable<T>
    {
        // A comparer for items of the given type.
        private readonly Comparer<T> comparer;

        // The actual items as a binary tree.
        private readonly List<Item> items = new List<Item>();

        // Gets the number of items in the container.
        public int Count
        {
            // Count is also the index one past the last leaf, which Enqueue uses as the new item's
            // starting position.
            get { return items.Count; }
        }

        // Initializes the PriorityQueue for a given type of object.
        // 
        // comparer: A comparer for items of the given type.
        // items: An optional collection of models to initialize the container with.
        public PriorityQueue( Comparer<T> comparer, IEnumerable<T> items = null )
        {
            // Ordering is min-first: the item whose Compare result is smallest sits at index 0, so
            // a comparer that reverses the order gives a max-heap.
            this.comparer = comparer;
            // Must run after the comparer is set, because building the heap compares items.
            Initialize( items );
        }

        // Initializes the PriorityQueue for a given type of object.
        // 
        // comparison: A comparison function for items of the given type.
        // items: An optional collection of models to initialize the container with.
        public PriorityQueue( Comparison<T> comparison, IEnumerable<T> items = null )
            : this( Comparer<T>.Create( comparison ), items ) {}

        // Initializes the PriorityQueue for a given type of object, if it implements the IComparable<T> interface.
        //
        // items: An optional collection of models to initialize the container with.
        public PriorityQueue( IEnumerable<T> items = null )
        {
            // Ensure that T is comparable, throw otherwise.
            if ( !GetType().GetGenericArguments()[ 0 ].GetInterfaces().Where( type => type.IsGenericType )
                                .Any( type => type.GetGenericTypeDefinition() == typeof ( IComparable<> ) ) )
            {
                // The check only looks at interfaces T declares; it does not test whether a
                // Comparer<T> could be used some other way.
                throw new ArgumentException(
                    "Cannot create an instance of PriorityQueue<T>, if T does not implement IComparable<T> and no Comparer<T> was given." );
            }

            // Create the comparer.
            comparer = Comparer<T>.Create( ( a, b ) => ( ( IComparable<T> )a ).CompareTo( b ) );
            // Any item handed in here is cast to IComparable<T> on every compare, so a null
            // element of a reference type will throw at the first comparison.
            Initialize( items );
        }

        // Initializes the PriorityQueue for the first time.
        private void Initialize( IEnumerable<T> initial )
        {
            // Both, if the given collection is null, or if it's empty, we can return—nothing to initialize.
            if ( initial == null || !initial.Any() )
                return;

            // Build the array from the given initial collection. We're simply adding the items, the array
            // will not be ordered at this point, a subsequent call to swapToLeaf() will do the trick.
            items.AddRange( initial.Select( ( item, index ) => new Item( item, index ) ) );

            // Resort the array.
            for ( int i = items.Count / 2 - 1; i >= 0; i-- )
                swapToLeaf( i );
        }

        // Provides access to an element of the container.
        [IndexerName( "Items" )]
        public Item this[ int index ]
        {
            // Returns the live Item, whose Index is kept in step with its position as long as it
            // stays in the queue.
            get { return items[ index ]; }
            // The setter stores the value as is, without updating Index or reordering, so the heap
            // order holds only if the caller keeps it.
            set { items[ index ] = value; }
        }

        // Clears the entire queue of items.
        public void Clear()
        {
            // Items already handed out keep their old Index values, so a later Remove or Update
            // with one of them is checked against the current list.
            items.Clear();
        }

        // Re-sorts the binary tree from the specified index to the root.
        private void swapToRoot( int index )
        {
            // Calculate the parent's index.
            int parentIndex = ( index - 1 ) / 2;

            // The root node has no parent. We compare both against each other to resort them, if necessary.
            if ( parentIndex >= 0 && comparer.Compare( items[ parentIndex ].Data, items[ index ].Data ) > 0 )
            {
                // Backup the parent.
                Item parent = items[ parentIndex ];

                // Swap both items.
                items[ parentIndex ] = items[ index ];
                // Both list slots are written before either Index changes, so every Item's Index
                // keeps matching its slot once the swap is done.
                items[ index ] = parent;

                // Update both item's indices.
                items[ parentIndex ].Index = parentIndex;
                // Stopping when the parent is not greater means equal items never swap, so ties
                // keep their current places.
                items[ index ].Index = index;

                // Resort the tree again, from this point on.
                swapToRoot( parentIndex );
            }
        }

        // Re-sorts the binary tree from the specified index to the leaves.
        private void swapToLeaf( int index )
        {
            // Calculate the child's index.
            int childIndex = index * 2 + 1;

            // In case we still have children, implying that we're not a leaf ourselves...
            if ( childIndex < items.Count )
            {
                // Increase the comparison index, if a second child exists, and if this one's value is smaller than the other one.
                childIndex += ( childIndex + 1 < items.Count && comparer.Compare( items[ childIndex ].Data, items[ childIndex + 1 ].Data ) > 0 ) ? 1 : 0;

                // If we're larger than the child, we need a swap.
                if ( comparer.Compare( items[ index ].Data, items[ childIndex ].Data ) > 0 )
                {
                    // Backup us.
                    Item current = items[ index ];

                    // Swap both items.
                    items[ index ] = items[ childIndex ];
                    // For example, with 9 at index 0 and children 4 and 2, 9 swaps with the
                    // smaller child 2, so the new root is never greater than either child.
                    items[ childIndex ] = current;

                    // Update both item's indices.
                    items[ index ].Index = index;
                    // Without both updates, Remove and Update would reject these items, because
                    // their Index would no longer point at their own slot.
                    items[ childIndex ].Index = childIndex;

                    // Resort the tree again, from this point on.
                    swapToLeaf( childIndex );
                }
            }
        }

        // Adds an item to the container.
        // 
        // data: The data to be added.
        // returns: The Item that was created containing the given data.
        public Item Enqueue( T data )
        {       
            //----------------------------------------
            //  Creating the item.
            //----------------------------------------
            Item item = new Item( data, items.Count );
            // The new item starts as the last leaf, at index Count before the add, and then moves
            // up.
            items.Add( item );

            // Re-sort the arrangement, in order to ensure integrity.
            swapToRoot( items.Count - 1 );

            // Callers keep this handle so they can later call Remove or Update on this exact
            // entry.
            return item;
        }

        // Removes the container's top most item and returns its data.
        // If no item exists, it will throw an InvalidOperationException.
        // 
        // returns: The removed item.
        public T Dequeue()
        {
            // Throw if the array is empty.
            if ( items.Count <= 0 )
                throw new InvalidOperationException( "Cannot Dequeue() elements from an empty PriorityQueue<T>." );

            //----------------------------------------
            //  Remove node.
            //----------------------------------------
            // Remove the node by moving the last one (and while it's still part of the collection!) to the first.
            // In case the array only contains one item, we can remove it directly, without moving stuff around.
            Item item = items[ 0 ];
            // With one item there is no last element to move into the root, so removing it
            // directly avoids a pointless swapToLeaf.
            if ( items.Count == 1 )
                items.RemoveAt( 0 );
            else
            {
                // Move the last item to the head.
                items[ 0 ] = items.Last();
                // The last slot is removed after its item has been copied to the root, so the item
                // stays in the list the whole time.
                items.RemoveAt( items.Count - 1 );
                // The moved item's Index still holds its old last position until it is set here.
                items[ 0 ].Index = 0;

                // Re-sort the array by swapping down.
                swapToLeaf( 0 );
            }

            // Change the index.
            item.Index = -1;

            // Setting Index to -1 makes the returned handle fail the check in Remove and Update.
            return item.Data;
        }

        // Returns a reference to the root node's item.
        public T Peek()
        {
            // Uses the same empty-queue error as Dequeue, but leaves the queue unchanged.
            if ( items.Count <= 0 )
                throw new InvalidOperationException( "Cannot Peek() an element from an empty PriorityQueue<T>." );

            // Index 0 always holds an item that compares no greater than any other, though ties
            // among equals may come out in any order.
            return items[ 0 ].Data;
        }

        // Removes the element at the given index of the container.
        // 
        // index: The index to remove.
        // returns: The removed element.
        public T RemoveAt( int index )
        {
            // An index outside the list throws ArgumentOutOfRangeException from the indexer before
            // Remove can check anything.
            return Remove( items[ index ] );
        }

        // Removes the given item from the container.
        // 
        // item: the item to remove.
        // returns: The data of the removed item.
        public T Remove( Item item )
        {
            // Throw if given item wasn't found in this PriorityQueue instance.
            if ( item.Index < 0 || item.Index >= items.Count || item != items[ item.Index ] )
                throw new ArgumentException( "The given instance cannot be removed, because it's not contained by this instance." );

            // Handle Empty case.
            if ( items.Count <= 0 )
                throw new InvalidOperationException( "Cannot remove elements from an empty container." );
            
            //----------------------------------------
            //  Remove item.
            //----------------------------------------
            // Optimization for when the last element is to be deleted, we can just do that with no resorting.
            if ( items.Count - 1 == item.Index )
                items.RemoveAt( item.Index );

            // Otherwise, we remove the element by moving the last one (and while it's still part of the collection!) to the designated index.
            else
            {
                // The last item can belong lower or higher than the removed one, so both sift
                // directions are needed after it moves in.
                items[ item.Index ] = items.Last();
                // item.Index is still the removed slot at this point, because the item is not
                // invalidated until after the reorder.
                items.RemoveAt( items.Count - 1 );
                // Only one of the next two calls moves anything; the other stops after one
                // comparison.
                items[ item.Index ].Index = item.Index;

                // This time we might need to move upwards.
                swapToLeaf( item.Index );
                // If swapToLeaf moved the item down, the slot now holds a former child that is not
                // less than its parent, so this call does nothing.
                swapToRoot( item.Index );
            }

            // Invalidate item.
            item.Index = -1;

            // Data stays readable on the removed handle even though its Index is now -1.
            return item.Data;
        }

        // Replaces a given item with another (different) item, that will contain different data.
        // The queue will be re-sorted afterwards.
        //
        // Example: FoundItem = Update( FoundItem, NewValue );
        // 
        // item: The item, which data's shall be updated.
        // data: The new data for the element.
        // returns: The updateded element.
        public Item Update( Item item, T data )
        {
            // Checking both position and identity rejects handles that are stale or belong to
            // another queue, even when their Index is in range.
            if ( item.Index < 0 || item.Index >= items.Count || item != items[ item.Index ] )
                throw new ArgumentException( "The given instance cannot be updated, because it's not contained by this instance." );

            // The old handle is invalidated, so callers must use the returned Item from now on.
            return UpdateAt( item.Index, data );
        }

        // Replaces the data of a given item at the specified index. The item will be replaced with another
        // (different) item, that will contain the new data. The queue will be re-sorted afterwards.
        //
        // Example: FoundItem = UpdateAt( FoundIndex, NewValue );
        // 
        // index: The index of the element to be updated.
        // data: The new data for the element.
        // returns: The updateded element.
        public Item UpdateAt( int index, T data )
        {
            // Throw if array is empty.
            if ( items.Count <= 0 )
                throw new InvalidOperationException( "Cannot update elements of an empty container." );
            
            //----------------------------------------
            //  Update item.
            //----------------------------------------
            // Invalidate the old and create a new item.
            items[ index ].Index = -1;
            // A new Item is created instead of changing Data, because Data has a private setter,
            // and any old handle becomes stale.
            Item item = new Item( data, index );

            // Insert the new item into the list.
            items[ index ] = item;

            // Re-sort the array by swapping in any direction. The data might have changed.
            swapToLeaf( index );
            // The new value may be smaller or larger than the old one, so both sift directions are
            // tried.
            swapToRoot( index );

            return item;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Items come out in heap array order, not sorted, and changing the queue while
            // enumerating throws from the List enumerator.
            return items.Select( item => item.Data ).GetEnumerator();
        }

        // Default interface that required, because of the IEnumerable<T> inheritance.
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #region Types

        /// <summary>
        /// Index -1 shows in the debugger for handles that are no longer in a queue.
        /// </summary>
        [DebuggerDisplay("[{Index}] = {Data}")]
        public class Item
        {
            // Gets the element's data that's actually important to store.
            public T Data { get; private set; }

            // Gets/sets the element's current index in the tree. This is used to invalidate
            // item's that are still valid and store the removal but retain the data.
            public int Index { get; internal set; }

            // Hide the constructor for internal use only.
            internal Item( T data, int index )
            {
                // Index must match the item's list slot while it is in the queue; every swap and
                // removal keeps them in step.
                Data = data;
                Index = index;
            }
        };

        #endregion
    };
};
