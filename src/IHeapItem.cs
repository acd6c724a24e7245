/*
 * Heap entries that compare with each other and store their own heap index.
 */
using System;

public interface IHeapItem<T> : IComparable<T> {
	int heapIndex {
		get;
		set;
	}
}
