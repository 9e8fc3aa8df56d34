/*
 * Provides raw-pointer helpers for allocator, container-element and small utility work over
 * FW.Node, FW.Edge, int, float and std.betweenness_vector data. Element construction follows one
 * pattern: write into a slot only when the slot pointer is non-null, and if construction fails,
 * pass the slot to the two-argument delete. std.betweenness_vector slots are copied by
 * BetweennessVectorCopyConstruct and torn down by BetweennessVectorDestroy, while pointer and
 * number slots are plain stores whose destroy helpers do nothing. Many helpers treat a struct's
 * first word as its whole state, such as iterator positions, owned pointers, shared counters,
 * guard flags and timer start ticks. Character allocation doubles a count into bytes and calls
 * ThrowBadAlloc when the count is too large or @new returns null.
 */
using System;
using System.Runtime.InteropServices;

internal unsafe partial class Module1
{
	/// <summary>
	/// Like every Forward and Move overload here, this returns its argument unchanged, so callers
	/// get back the same address they passed in.
	/// </summary>
	internal static unsafe std.betweenness_vector* Forward(std.betweenness_vector* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Builds an element in place through BetweennessVectorCopyConstruct. If
	/// BetweennessVectorCopyConstruct throws before done is set, the finally passes the slot to the
	/// two-argument delete. On success, or when _Ptr is null, that call is skipped.
	/// </summary>
	internal static unsafe void Construct(std.vo* _Al, std.betweenness_vector* _Ptr, std.betweenness_vector* _V0)
	{
		// ptr and _Ptr hold the same address throughout, so both arguments of the cleanup delete
		// name the one slot being built.
		std.betweenness_vector* ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				BetweennessVectorCopyConstruct(_Ptr, _V0);
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe std.betweenness_vector* Move(std.betweenness_vector* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Follows the same pattern as Construct for std.betweenness_vector:
	/// BetweennessVectorCopyConstruct copies _V0 into the slot, and a throw leads to the
	/// two-argument delete.
	/// </summary>
	internal static unsafe void ConstructMoved(std.vo* _Al, std.betweenness_vector* _Ptr, std.betweenness_vector* _V0)
	{
		std.betweenness_vector* ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				BetweennessVectorCopyConstruct(_Ptr, _V0);
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Ignores both arguments, so disposing through this disposer leaves the element and its memory
	/// untouched.
	/// </summary>
	internal static unsafe void DisposeNothing(boost.intrusive.detail.null_disposer* disposer, boost.heap.detail.hv* A_0)
	{
	}

	/// <summary>
	/// Scalar-tagged ranges need no per-element teardown, so this DestroyRange overload and every
	/// other one here does nothing with the range from _First to _Last. Freeing the storage is left
	/// to the caller.
	/// </summary>
	internal static unsafe void DestroyRange(FW.Node** _First, FW.Node** _Last, std.ih* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	/// <summary>
	/// Returns a default scalar tag, and the arguments only choose the overload. Pointer and number
	/// element types get this tag, which pairs with the empty DestroyRange bodies.
	/// </summary>
	internal static unsafe std._Scalar_ptr_iterator_tag PointerCategory(FW.Edge** A_0, FW.Edge** A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	internal static unsafe void DestroyRange(FW.Edge** _First, FW.Edge** _Last, std.io* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	internal static unsafe std._Scalar_ptr_iterator_tag PointerCategory(std.int_vector** A_0, std.int_vector** A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	internal static unsafe void DestroyRange(std.int_vector** _First, std.int_vector** _Last, std.iv* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	internal static unsafe std._Scalar_ptr_iterator_tag PointerCategory(std.float_vector** A_0, std.float_vector** A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	internal static unsafe void DestroyRange(std.float_vector** _First, std.float_vector** _Last, std.jb* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	internal static unsafe boost.heap.detail.je** Forward(boost.heap.detail.je** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std._Scalar_ptr_iterator_tag PointerCategory(int* A_0, int* A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	internal static unsafe void DestroyRange(int* _First, int* _Last, std.jl* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	internal static unsafe std._Scalar_ptr_iterator_tag PointerCategory(float* A_0, float* A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	internal static unsafe void DestroyRange(float* _First, float* _Last, std.jq* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	/// <summary>
	/// Empty, like the other DestroyElement overloads: no teardown runs for these element types,
	/// and the slot bytes stay as they are.
	/// </summary>
	internal static unsafe void DestroyElement(std.vy* _Al, std.jw** _Ptr)
	{
	}

	internal static unsafe std._Scalar_ptr_iterator_tag PointerCategory(double* A_0, double* A_1)
	{
		std._Scalar_ptr_iterator_tag result = default(std._Scalar_ptr_iterator_tag);
		return result;
	}

	internal static unsafe void DestroyRange(double* _First, double* _Last, std.kg* _Al, std._Scalar_ptr_iterator_tag _Tag)
	{
	}

	/// <summary>
	/// Returns null whatever A_0 holds. As with every NullPointer overload, the argument only
	/// selects the pointer type.
	/// </summary>
	internal static unsafe double* NullPointer(double* A_0)
	{
		return null;
	}

	internal static unsafe void DestroyElement(std.vz* _Al, std.kj** _Ptr)
	{
	}

	/// <summary>
	/// std.betweenness_vector is tagged nonscalar, unlike the pointer and number types, because its
	/// elements are torn down through BetweennessVectorDestroy.
	/// </summary>
	internal static unsafe std._Nonscalar_ptr_iterator_tag PointerCategory(std.betweenness_vector* A_0, std.betweenness_vector* A_1)
	{
		std._Nonscalar_ptr_iterator_tag result = default(std._Nonscalar_ptr_iterator_tag);
		return result;
	}

	/// <summary>
	/// The nonscalar tag sends CopyBackwardByCategory down the element-by-element path, with the
	/// same category PointerCategory gives for std.betweenness_vector.
	/// </summary>
	internal static unsafe std.betweenness_vector* CopyBackward(std.betweenness_vector* _First, std.betweenness_vector* _Last, std.betweenness_vector* _Dest, std.vq* _Al)
	{
		// Only the tag's type matters for choosing the CopyBackwardByCategory overload, so a
		// default value is enough.
		std._Nonscalar_ptr_iterator_tag category = default(std._Nonscalar_ptr_iterator_tag);
		return CopyBackwardByCategory(_First, _Last, _Dest, _Al, 0L, category);
	}

	internal static unsafe void DestroyElement(std.vy* _Al, std.ko* _Ptr)
	{
	}

	internal static unsafe void DestroyElement(std.vz* _Al, std.km* _Ptr)
	{
	}

	internal static unsafe boost.heap.detail.je** Move(boost.heap.detail.je** _Src)
	{
		return _Src;
	}

	/// <summary>
	/// Stores _Src into *_Dest and returns _Dest so calls can chain. The old value at *_Dest is
	/// overwritten without being released.
	/// </summary>
	internal static unsafe boost.heap.detail.je*** Assign(boost.heap.detail.je*** _Dest, boost.heap.detail.je** _Src)
	{
		*_Dest = _Src;
		return _Dest;
	}

	internal static unsafe std.jw** Forward(std.jw** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Uses the same guard pattern as the std.betweenness_vector Construct, but the copy is a
	/// single store of the pointer held at _V0. The object it points to is shared, not duplicated.
	/// </summary>
	internal static unsafe void Construct(std.vy* _Al, std.jw** _Ptr, std.jw** _V0)
	{
		std.jw** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe std.kj** Forward(std.kj** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void Construct(std.vz* _Al, std.kj** _Ptr, std.kj** _V0)
	{
		std.kj** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe std.float_vector* Forward(std.float_vector* _Arg)
	{
		return _Arg;
	}

	internal static unsafe boost.intrusive.kw* Forward(boost.intrusive.kw* uptr)
	{
		return uptr;
	}

	/// <summary>
	/// Stores *_Val into the slot only when _Ptr is non-null. Unlike Construct, it has no done flag
	/// or cleanup path.
	/// </summary>
	internal static unsafe void PlacementConstruct(std.ie* _Al, FW.Node** _Ptr, FW.Node** _Val)
	{
		if (_Ptr != null)
		{
			*_Ptr = *_Val;
		}
	}

	internal static unsafe void PlacementConstruct(std.il* _Al, FW.Edge** _Ptr, FW.Edge** _Val)
	{
		if (_Ptr != null)
		{
			*_Ptr = *_Val;
		}
	}

	internal static unsafe void PlacementConstruct(std.jj* _Al, int* _Ptr, int* _Val)
	{
		if (_Ptr != null)
		{
			*_Ptr = *_Val;
		}
	}

	internal static unsafe void PlacementConstruct(std.jo* _Al, float* _Ptr, float* _Val)
	{
		if (_Ptr != null)
		{
			*_Ptr = *_Val;
		}
	}

	/// <summary>
	/// The iterator's first word is its current element address. SetIteratorPointer writes that
	/// word and GetIteratorPointer reads it back, with no range check.
	/// </summary>
	internal static unsafe std.node_vector_iterator* SetIteratorPointer(std.node_vector_iterator* this_, FW.Node** _Right)
	{
		*(FW.Node***)this_ = _Right;
		return this_;
	}

	internal static unsafe FW.Node** GetIteratorPointer(std.node_vector_iterator* this_)
	{
		return *(FW.Node***)this_;
	}

	/// <summary>
	/// Frees only the node's memory through one-argument delete. The node's value is not torn down
	/// here, so any teardown has to happen before this call.
	/// </summary>
	internal static unsafe void FreeNode(std.ju* this_, std.jw* _Newnode)
	{
		delete((void*)_Newnode);
	}

	internal static unsafe void FreeNode(std.vg* this_, std.jw* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe void FreeNode(std.he* this_, std.kj* _Newnode)
	{
		delete((void*)_Newnode);
	}

	internal static unsafe void FreeNode(std.vh* this_, std.kj* _Pnode)
	{
		delete((void*)_Pnode);
	}

	/// <summary>
	/// Clears the first eight bytes, the one word this type is treated as holding. The other
	/// ZeroInit overloads do the same, except the boost.dummy_property_map one, which clears four
	/// bytes.
	/// </summary>
	internal static unsafe std.hf* ZeroInit(std.hf* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	/// <summary>
	/// Reinterprets this_ as std.kn and hands it to hpr. The std.vm InitFromBase does the same,
	/// while the std.jv and std.vj versions go through hps as std.kp.
	/// </summary>
	internal static unsafe std.hf* InitFromBase(std.hf* this_)
	{
		hpr((std.kn*)this_);
		return this_;
	}

	/// <summary>
	/// Constructs through BetweennessVectorCopyConstruct with the same null check and cleanup on
	/// throw as Construct.
	/// </summary>
	internal static unsafe void AllocatorConstruct(std.vo* _Al, std.betweenness_vector* _Ptr, std.betweenness_vector* _Val)
	{
		std.betweenness_vector* ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				BetweennessVectorCopyConstruct(_Ptr, _Val);
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe std.jv* ZeroInit(std.jv* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe std.jv* InitFromBase(std.jv* this_)
	{
		hps((std.kp*)this_);
		return this_;
	}

	/// <summary>
	/// The allocator's address becomes the object's first word, replacing whatever was there. The
	/// allocator is referred to, not copied.
	/// </summary>
	internal static unsafe boost.heap.detail.ce* InitWithAllocator(boost.heap.detail.ce* this_, std.ji* alloc)
	{
		*(std.ji**)this_ = alloc;
		return this_;
	}

	internal static unsafe std.kn* ZeroInit(std.kn* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe std.kp* ZeroInit(std.kp* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe void Construct(std.ie* _Al, FW.Node** _Ptr, FW.Node** _V0)
	{
		FW.Node** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void ConstructMoved(std.ie* _Al, FW.Node** _Ptr, FW.Node** _V0)
	{
		FW.Node** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void Construct(std.il* _Al, FW.Edge** _Ptr, FW.Edge** _V0)
	{
		FW.Edge** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void Construct(std.it* _Al, std.int_vector** _Ptr, std.int_vector** _V0)
	{
		std.int_vector** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void DestroyElement(std.it* _Al, std.int_vector** _Ptr)
	{
	}

	internal static unsafe void Construct(std.iz* _Al, std.float_vector** _Ptr, std.float_vector** _V0)
	{
		std.float_vector** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void DestroyElement(std.iz* _Al, std.float_vector** _Ptr)
	{
	}

	internal static unsafe void Construct(std.jj* _Al, int* _Ptr, int* _V0)
	{
		int* ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void Construct(std.jo* _Al, float* _Ptr, float* _V0)
	{
		float* ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe std.ko* Forward(std.ko* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void Construct(std.ka* _Al, FW.NodeBetweenness** _Ptr, FW.NodeBetweenness** _V0)
	{
		FW.NodeBetweenness** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// The result ignores both arguments, so any two std.ka compare equal.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AllocatorsEqual(std.ka* A_0, std.ka* A_1)
	{
		return true;
	}

	internal static unsafe std.km* Forward(std.km* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void AllocatorConstructMoved(std.vo* _Al, std.betweenness_vector* _Ptr, std.betweenness_vector* _V0)
	{
		std.betweenness_vector* ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				BetweennessVectorCopyConstruct(_Ptr, _V0);
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe FW.Node** NullPointer(FW.Node** A_0)
	{
		return null;
	}

	internal static unsafe FW.Edge** NullPointer(FW.Edge** A_0)
	{
		return null;
	}

	internal static unsafe std.int_vector** NullPointer(std.int_vector** A_0)
	{
		return null;
	}

	internal static unsafe std.float_vector** NullPointer(std.float_vector** A_0)
	{
		return null;
	}

	internal static unsafe int* NullPointer(int* A_0)
	{
		return null;
	}

	internal static unsafe float* NullPointer(float* A_0)
	{
		return null;
	}

	internal static unsafe void AllocatorDestroy(std.vy* _Al, std.jw** _Ptr)
	{
	}

	internal static unsafe FW.NodeBetweenness** NullPointer(FW.NodeBetweenness** A_0)
	{
		return null;
	}

	internal static unsafe void AllocatorDestroy(std.vz* _Al, std.kj** _Ptr)
	{
	}

	/// <summary>
	/// Runs BetweennessVectorDestroy on the element but leaves its storage allocated. The std.vo
	/// DestroyEntry and AllocatorDestroy behave the same way, unlike DeletingDestructor with bit 0
	/// set, which also frees the memory.
	/// </summary>
	internal static unsafe void DestroyEntry(std.vq* _Al, std.betweenness_vector* _Ptr)
	{
		BetweennessVectorDestroy(_Ptr);
	}

	internal static unsafe std.betweenness_vector* NullPointer(std.betweenness_vector* A_0)
	{
		return null;
	}

	internal static unsafe void AllocatorDestroy(std.vy* _Al, std.ko* _Ptr)
	{
	}

	internal static unsafe void AllocatorDestroy(std.vz* _Al, std.km* _Ptr)
	{
	}

	internal static unsafe void AllocatorConstruct(std.vy* _Al, std.jw** _Ptr, std.jw** _V0)
	{
		std.jw** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void AllocatorConstruct(std.vz* _Al, std.kj** _Ptr, std.kj** _V0)
	{
		std.kj** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	/// <summary>
	/// Each MaxSize and AllocatorMaxSize overload returns a fixed limit that does not depend on its
	/// argument. std.ju, std.vw and std.vy share one value, and std.he, std.vx and std.vz share
	/// another.
	/// </summary>
	internal static unsafe ulong MaxSize(std.ju* this_)
	{
		return 461168601842738790uL;
	}

	internal static unsafe ulong MaxSize(std.he* this_)
	{
		return 384307168202282325uL;
	}

	internal static unsafe std.vj* InitFromBase(std.vj* this_)
	{
		hps((std.kp*)this_);
		return this_;
	}

	internal static unsafe std.vm* InitFromBase(std.vm* this_)
	{
		hpr((std.kn*)this_);
		return this_;
	}

	internal static unsafe ulong MaxSize(std.vw* this_)
	{
		return 461168601842738790uL;
	}

	internal static unsafe ulong MaxSize(std.vx* this_)
	{
		return 384307168202282325uL;
	}

	internal static unsafe ulong MaxSize(std.vy* _Al)
	{
		return 461168601842738790uL;
	}

	internal static unsafe ulong MaxSize(std.vz* _Al)
	{
		return 384307168202282325uL;
	}

	internal static unsafe ulong AllocatorMaxSize(std.vy* this_)
	{
		return 461168601842738790uL;
	}

	internal static unsafe ulong AllocatorMaxSize(std.vz* this_)
	{
		return 384307168202282325uL;
	}

	/// <summary>
	/// Returns _Node unchanged; _Unused only selects the overload.
	/// </summary>
	internal static unsafe std.jw* ToNode(std.ju* this_, std.jw* _Node, std.ko* _Unused)
	{
		return _Node;
	}

	internal static unsafe std.kj* ToNode(std.he* this_, std.kj* _Node, std.km* _Unused)
	{
		return _Node;
	}

	internal static unsafe void DestroyEntry(std.vo* _Al, std.betweenness_vector* _Ptr)
	{
		BetweennessVectorDestroy(_Ptr);
	}

	internal static unsafe std.vj* Forward(std.vj* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.vj* Move(std.vj* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.vm* Forward(std.vm* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.vm* Move(std.vm* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void AllocatorDestroy(std.vo* _Al, std.betweenness_vector* _Ptr)
	{
		BetweennessVectorDestroy(_Ptr);
	}

	internal static unsafe std.betweenness_vector* Unchecked(std.betweenness_vector* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Always runs the element teardown through BetweennessVectorDestroy. It frees the memory only
	/// when bit 0 of flags is set, and returns this_ either way, so the returned pointer must not
	/// be dereferenced when that bit was set.
	/// </summary>
	internal static unsafe void* DeletingDestructor(std.betweenness_vector* this_, uint flags)
	{
		BetweennessVectorDestroy(this_);
		if ((flags & 1u) != 0u)
		{
			delete((void*)this_);
		}
		return (void*)this_;
	}

	/// <summary>
	/// fabsf and abs both go through Math.Abs, so -2.5f gives 2.5f and NaN stays NaN.
	/// </summary>
	internal static float fabsf(float _X)
	{
		return Math.Abs(_X);
	}

	internal static float abs(float _X)
	{
		return Math.Abs(_X);
	}

	/// <summary>
	/// _N counts chars, and each char is two bytes, so 3 chars move 6 bytes. memmove allows the two
	/// ranges to overlap, and its result, the destination, is returned as a char pointer.
	/// </summary>
	internal static unsafe char* wmemmove(char* _S1, char* _S2, ulong _N)
	{
		return (char*)memmove((void*)_S1, (void*)_S2, _N * 2uL);
	}

	internal static int INT_MAX()
	{
		return int.MaxValue;
	}

	internal static uint UINT_MAX()
	{
		return uint.MaxValue;
	}

	internal static ulong SIZE_T_MAX()
	{
		return ulong.MaxValue;
	}

	internal unsafe static char* MoveChars(char* _First1, char* _First2, ulong _Count)
	{
		char* result;
		// A zero count returns _First1 without calling wmemmove, so neither pointer is touched in
		// that case.
		if (_Count == 0UL)
		{
			result = _First1;
		}
		else
		{
			result = wmemmove(_First1, _First2, _Count);
		}
		return result;
	}

	/// <summary>
	/// Copies one two-byte code unit through ushort pointers.
	/// </summary>
	internal unsafe static void AssignChar(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	internal unsafe static void DestroyException(std.invalid_argument* a)
	{
		ExceptionDestroy((std.exception*)a);
	}

	/// <summary>
	/// Returns this_ without reading other, so no state is copied.
	/// </summary>
	internal static unsafe boost.boolean_archetype* Assign(boost.boolean_archetype* this_, boost.boolean_archetype* other)
	{
		return this_;
	}

	internal unsafe static boost.dummy_property_map* ZeroInit(boost.dummy_property_map* this_)
	{
		*(int*)this_ = 0;
		return this_;
	}

	internal static unsafe boost.dummy_property_map* Assign(boost.dummy_property_map* this_, boost.dummy_property_map* x)
	{
		*(int*)this_ = *(int*)x;
		return this_;
	}

	/// <summary>
	/// Empty. The derived overloads cast to std.exception and call ExceptionDestroy, not this
	/// method.
	/// </summary>
	internal static unsafe void DestroyException(std.exception* A_0)
	{
	}

	/// <summary>
	/// The first word holds the counter pointer. Zero means no counter is shared, so ReleaseCounter
	/// is called only when it is nonzero.
	/// </summary>
	internal unsafe static void ReleaseSharedCount(boost.detail.shared_count* this_)
	{
		ulong num = (ulong)(*(long*)this_);
		if (num != 0uL)
		{
			ReleaseCounter(num);
		}
	}

	internal unsafe static void DestroyException(boost.bad_weak_ptr* a)
	{
		ExceptionDestroy((std.exception*)a);
	}

	internal static boost.two_bit_color_type white_color()
	{
		return boost.two_bit_color_type.two_bit_white;
	}

	internal static boost.two_bit_color_type gray_color()
	{
		return boost.two_bit_color_type.two_bit_gray;
	}

	internal static boost.two_bit_color_type black_color()
	{
		return boost.two_bit_color_type.two_bit_black;
	}

	internal unsafe static void DestroyException(boost.bad_graph* a)
	{
		ExceptionDestroy((std.exception*)a);
	}

	internal unsafe static void DestroyException(boost.negative_edge* a)
	{
		ExceptionDestroy((std.exception*)a);
	}

	/// <summary>
	/// Writes 1 into the guard's first byte. Assign below writes the same value into its source.
	/// </summary>
	internal unsafe static void disable(boost.multi_index.detail.scope_guard_impl_base* this_)
	{
		*(sbyte*)this_ = 1;
	}

	/// <summary>
	/// Copies the flag byte from other, then sets other's byte to 1, so other ends up as if disable
	/// had been called on it and only this_ keeps the flag other had. For example, with other at 0
	/// and this_ at 1, the result is this_ at 0 and other at 1.
	/// </summary>
	internal unsafe static boost.multi_index.detail.scope_guard_impl_base* Assign(boost.multi_index.detail.scope_guard_impl_base* this_, boost.multi_index.detail.scope_guard_impl_base* other)
	{
		*(byte*)this_ = *(byte*)other;
		*(sbyte*)other = 1;
		return this_;
	}

	/// <summary>
	/// Copies the four-byte value. The collection_size_type Assign below copies eight bytes the
	/// same way.
	/// </summary>
	internal unsafe static boost.serialization.version_type* Assign(boost.serialization.version_type* this_, boost.serialization.version_type* t_)
	{
		*(int*)this_ = *(int*)t_;
		return this_;
	}

	internal unsafe static boost.serialization.collection_size_type* Assign(boost.serialization.collection_size_type* this_, boost.serialization.collection_size_type* t_)
	{
		*(long*)this_ = *(long*)t_;
		return this_;
	}

	internal unsafe static long GetTime(long* _Time)
	{
		return _time64(_Time);
	}

	/// <summary>
	/// The timer's only state is the clock() reading taken here or by restart, and elapsed measures
	/// from that reading.
	/// </summary>
	internal unsafe static boost.timer* InitTimer(boost.timer* this_)
	{
		*(int*)this_ = clock();
		return this_;
	}

	internal unsafe static void restart(boost.timer* this_)
	{
		*(int*)this_ = clock();
	}

	internal unsafe static double elapsed(boost.timer* this_)
	{
		// Divides the tick difference by 1000.0. For example, a start of 2500 and a current
		// reading of 4000 give 1.5.
		return (double)(clock() - *(int*)this_) / 1000.0;
	}

	internal unsafe static boost.detail.report_errors_reminder* InitReportErrorsReminder(boost.detail.report_errors_reminder* this_)
	{
		*(sbyte*)this_ = 0;
		return this_;
	}

	/// <summary>
	/// Hands the address of hwq to _atexit_m as a function pointer that takes no arguments and
	/// returns nothing.
	/// </summary>
	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m((delegate*<void>)(&hwq));
	}

	/// <summary>
	/// Ignores argc and argv, makes one run_test call with 10 and 50, and always returns 0.
	/// </summary>
	internal unsafe static int main(int argc, sbyte** argv)
	{
		run_test(10u, 50u);
		return 0;
	}

	internal static unsafe void Tidy(std.gc* this_)
	{
		hxp(this_, true, 0uL);
	}

	internal static unsafe boost.exception_detail.gp* ZeroInit(boost.exception_detail.gp* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	/// <summary>
	/// Reads the container pointer from x's first word and passes it to hxt together with this_.
	/// GetContainer reads the same word back.
	/// </summary>
	internal static unsafe boost.exception_detail.gp* CopyFrom(boost.exception_detail.gp* this_, boost.exception_detail.gp* x)
	{
		hxt(this_, *(boost.exception_detail.error_info_container**)x);
		return this_;
	}

	internal static unsafe boost.exception_detail.error_info_container* GetContainer(boost.exception_detail.gp* this_)
	{
		return *(boost.exception_detail.error_info_container**)this_;
	}

	/// <summary>
	/// Stores the enum's integer value in the first four bytes.
	/// </summary>
	internal static unsafe boost.detail.aag* InitColor(boost.detail.aag* this_, boost.default_color_type default_value)
	{
		*(int*)this_ = (int)default_value;
		return this_;
	}

	internal static unsafe boost.random.aax* SeedRandom(boost.random.aax* this_, uint* x0)
	{
		hxv(this_, x0);
		return this_;
	}

	internal static unsafe void Tidy(std.aaz* this_)
	{
		hxz(this_);
	}

	/// <summary>
	/// Deletes the object whose address sits in the first word, for example one stored by InitOwner
	/// for boost.aba. The address stays in that word after the delete.
	/// </summary>
	internal static unsafe void DeletePointee(boost.aba* this_)
	{
		delete(*(void**)this_);
	}

	internal static unsafe boost.detail.abc* ZeroInit(boost.detail.abc* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe void DeletePointee(std.abe* this_)
	{
		delete(*(void**)this_);
	}

	internal static unsafe std.lm* Forward(std.lm* this_)
	{
		return this_;
	}

	/// <summary>
	/// Returns other as is and never reads this_. Every Rebind overload here behaves the same way.
	/// </summary>
	internal static unsafe std.lz* Rebind(std.ln* this_, std.lz* other)
	{
		return other;
	}

	internal static unsafe void Tidy(std.aay* this_)
	{
		hys(this_);
	}

	internal static unsafe void DeletePointee(std.abf* this_)
	{
		delete(*(void**)this_);
	}

	internal static unsafe boost.abi* ZeroInit(boost.abi* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	/// <summary>
	/// AsBase and AsCounter both return this_'s own address under another type, with no offset
	/// applied.
	/// </summary>
	internal static unsafe boost.detail.abc* AsBase(boost.abd* this_)
	{
		return (boost.detail.abc*)this_;
	}

	internal static unsafe boost.detail.abc* AsCounter(boost.abd* this_)
	{
		return (boost.detail.abc*)this_;
	}

	internal static unsafe std.hm* Rebind(std.hm* this_, std.hm* other)
	{
		return other;
	}

	internal static unsafe std.lz* Rebind(std.lz* this_, std.lz* other)
	{
		return other;
	}

	internal static unsafe std.lz* Forward(std.lz* this_)
	{
		return this_;
	}

	/// <summary>
	/// _Count is ignored. Every Deallocate overload frees its pointer with one-argument delete,
	/// whatever the count.
	/// </summary>
	internal static unsafe void Deallocate(std.lz* this_, char* _Ptr, ulong _Count)
	{
		delete((void*)_Ptr);
	}

	internal static uint One()
	{
		return 1u;
	}

	internal static uint IntMaxMinusOne()
	{
		return 2147483646u;
	}

	internal static unsafe void FreeNode(std.abf* this_, std.abk* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe std.yg* ZeroInit(std.yg* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe std.abn* Rebind(std.abm* this_, std.abn* other)
	{
		return other;
	}

	internal static unsafe void Deallocate(std.abn* this_, boost.detail.abl.config.stored_vertex* _Ptr, ulong _Count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Returns this_ without reading _Right. None of the CopyConstruct overloads here transfer any
	/// state.
	/// </summary>
	internal static unsafe std.hm* CopyConstruct(std.hm* this_, std.hk* _Right)
	{
		return this_;
	}

	internal static unsafe std.hk* CopyConstruct(std.hk* this_, std.hk* _Al)
	{
		return this_;
	}

	internal static unsafe ulong MaxSize(std.gc* this_)
	{
		return 9223372036854775806uL;
	}

	internal static unsafe void Deallocate(std.lm* this_, char* _Ptr, ulong _Count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe std.lz* CopyConstruct(std.lz* this_, std.lm* _Right)
	{
		return this_;
	}

	internal static unsafe std.lm* CopyConstruct(std.lm* this_, std.lm* _Al)
	{
		return this_;
	}

	internal static unsafe void FreeNode(std.abe* this_, std.abk* _Pnode)
	{
		delete((void*)_Pnode);
	}

	internal static unsafe std.abr* Rebind(std.abf* this_, std.abr* other)
	{
		return other;
	}

	internal static unsafe void Deallocate(std.abr* this_, std.abk* _Ptr, ulong _Count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Treats the node's first field as its next link and returns that field's address, so callers
	/// can read or overwrite the link in place.
	/// </summary>
	internal static unsafe std.abk** NextLink(std.abk* _Pnode)
	{
		return (std.abk**)_Pnode;
	}

	internal static unsafe std.yx* ZeroInit(std.yx* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe void Deallocate(std.abu* this_, boost.detail.abl.config.stored_vertex* _Ptr, ulong _Count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe std.abn* Forward(std.abn* this_)
	{
		return this_;
	}

	internal static unsafe std.hk* Rebind(std.hk* this_, std.hk* other)
	{
		return other;
	}

	internal static unsafe std.lm* Rebind(std.lm* this_, std.lm* other)
	{
		return other;
	}

	internal static unsafe char* Allocate(std.lz* this_, ulong _Count)
	{
		// block stays null for a zero count, so a request for zero chars returns null without
		// calling @new or ThrowBadAlloc.
		void* block = null;
		if (_Count != 0uL)
		{
			// The count limit keeps the doubling to bytes from overflowing 64 bits; any count up
			// to 9223372036854775807 times 2 still fits in a ulong. On a count over the limit or a
			// null result from @new, ThrowBadAlloc is called and null is returned.
			if (_Count > 9223372036854775807uL || (block = @new(_Count * 2uL)) == null)
			{
				ThrowBadAlloc();
				// This null return is reached only if ThrowBadAlloc returns instead of throwing.
				return null;
			}
		}
		return (char*)block;
	}

	/// <summary>
	/// Matches the largest count Allocate accepts before it calls ThrowBadAlloc.
	/// </summary>
	internal static unsafe ulong MaxSize(std.lz* this_)
	{
		return 9223372036854775807uL;
	}

	internal static unsafe std.abr* Forward(std.abr* this_)
	{
		return this_;
	}

	internal static unsafe void Deallocate(std.abw* this_, std.abk* _Ptr, ulong _Count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe std.zh* ZeroInit(std.zh* this_)
	{
		*(long*)this_ = 0L;
		return this_;
	}

	internal static unsafe std.abu* Forward(std.abu* this_)
	{
		return this_;
	}

	/// <summary>
	/// Follows the same steps as the std.lz Allocate: a count of 4 requests 8 bytes, and a count of
	/// zero requests nothing and returns null.
	/// </summary>
	internal static unsafe char* Allocate(std.lm* this_, ulong _Count)
	{
		void* block = null;
		if (_Count != 0uL)
		{
			if (_Count > 9223372036854775807uL || (block = @new(_Count * 2uL)) == null)
			{
				ThrowBadAlloc();
				return null;
			}
		}
		return (char*)block;
	}

	internal static unsafe ulong MaxSize(std.lm* _Al)
	{
		return 9223372036854775807uL;
	}

	internal static unsafe std.abw* Forward(std.abw* this_)
	{
		return this_;
	}

	internal static unsafe ulong AllocatorMaxSize(std.lm* this_)
	{
		return 9223372036854775807uL;
	}

	/// <summary>
	/// Returns the index of the highest set bit. For example, 80 gives 6: no bits above 32, 16 or 8
	/// are set, bits above 4 are set so value becomes 5 and 4 is added, then bits above 2 are set
	/// so value becomes 1 and 2 is added, and 1 &gt;&gt; 1 adds 0. Both 0 and 1 give 0.
	/// </summary>
	internal static int HighestBitIndex(ulong t)
	{
		// Each step halves the search width: if any bit above the lower part is set, the value
		// shifts right by that width and the width is added to the result.
		int shift32 = (t & 0xFFFFFFFF00000000uL) == 0uL ? 0 : 32;
		ulong value = t >> shift32;
		int shift16 = (value & 0xFFFFFFFFFFFF0000uL) == 0uL ? 0 : 16;
		value >>= shift16;
		int shift8 = (value & 0xFFFFFFFFFFFFFF00uL) == 0uL ? 0 : 8;
		value >>= shift8;
		int shift4 = (value & 0xFFFFFFFFFFFFFFF0uL) == 0uL ? 0 : 4;
		value >>= shift4;
		int shift2 = (value & 0xFFFFFFFFFFFFFFFCuL) == 0uL ? 0 : 2;
		value >>= shift2;
		// After the two-bit step, value is 0 to 3. value >> 1 gives 1 for 2 or 3 and 0 for 0 or 1.
		return (int)(value >> 1) + shift2 + shift4 + shift8 + shift16 + shift32;
	}

	internal static unsafe boost.tuples.acc* MakeTuple(boost.tuples.acc* this_, boost.detail.abc* t0, boost.detail.abc* t1)
	{
		ibz(this_, t0, t1);
		return this_;
	}

	/// <summary>
	/// Compares only the first eight bytes of each object, so two objects that differ only in later
	/// bytes compare equal.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NotEqual(boost.abd* lhs, boost.abd* rhs)
	{
		return *(long*)lhs != *(long*)rhs;
	}

	/// <summary>
	/// The index is the first eight bytes of the edge object. The ulong overload below returns the
	/// number it is given.
	/// </summary>
	internal static unsafe ulong GetIndex(boost.detail.acf* e, boost.zy* _Unused)
	{
		return *(ulong*)e;
	}

	internal static unsafe ulong GetIndex(ulong n, boost.zz* _Unused)
	{
		return n;
	}

	/// <summary>
	/// This overload stores the pointer held at *p, not p itself, while the int* overload below
	/// stores its argument directly. Either way the map refers to the ints rather than copying
	/// them.
	/// </summary>
	internal static unsafe boost.acg* InitPropertyMap(boost.acg* this_, int** p)
	{
		*(int**)this_ = *p;
		return this_;
	}

	internal static unsafe void DeleteProperty(boost.no_property* x)
	{
		delete((void*)x);
	}

	/// <summary>
	/// Uses the same guard pattern as Construct, with the copy being a single store of the char
	/// pointer held at _V0. The characters themselves are not copied.
	/// </summary>
	internal static unsafe void Construct(std.lz* _Al, char** _Ptr, char** _V0)
	{
		char** ptr = _Ptr;
		bool done = false;
		try
		{
			if (_Ptr != null)
			{
				*_Ptr = *_V0;
			}
			done = true;
		}
		finally
		{
			if (!done)
			{
				delete((void*)ptr, (void*)_Ptr);
			}
		}
	}

	internal static unsafe void DestroyElement(std.lz* _Al, char** _Ptr)
	{
	}

	internal static unsafe char* Forward(char* _Val)
	{
		return _Val;
	}

	internal static unsafe std.abk** Forward(std.abk** _Val)
	{
		return _Val;
	}

	internal static unsafe void DestroyElement(std.abr* _Al, std.abk** _Ptr)
	{
	}

	internal static unsafe boost.abx* Forward(boost.abx* _Val)
	{
		return _Val;
	}

	internal static unsafe void DestroyElement(std.abr* _Al, boost.abx* _Ptr)
	{
	}

	/// <summary>
	/// Behaves like the std.lz and std.lm Allocate overloads; _Unused only selects this overload.
	/// </summary>
	internal static unsafe char* Allocate(ulong _Count, char* _Unused)
	{
		void* block = null;
		if (_Count != 0uL)
		{
			if (_Count > 9223372036854775807uL || (block = @new(_Count * 2uL)) == null)
			{
				ThrowBadAlloc();
				return null;
			}
		}
		return (char*)block;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsLinked(boost.intrusive.detail.ku* this_)
	{
		boost.intrusive.kw* next = *(boost.intrusive.kw**)this_;
		// A node whose next pointer is null, or points back at the node itself, counts as
		// unlinked. Any other address means it is linked.
		return next != null && (nint)next != (nint)this_;
	}

	/// <summary>
	/// Copies this_'s first word into result and returns result, leaving this_ unchanged.
	/// </summary>
	internal static unsafe std.yg* CopyHandle(std.aay* this_, std.yg* result)
	{
		*(long*)result = *(long*)this_;
		return result;
	}

	/// <summary>
	/// Stores p as the owned pointer. DeletePointee for boost.aba later deletes whatever address
	/// this word holds.
	/// </summary>
	internal static unsafe boost.aba* InitOwner(boost.aba* this_, boost.no_property* p)
	{
		*(boost.no_property**)this_ = p;
		return this_;
	}

	internal static unsafe boost.acg* InitPropertyMap(boost.acg* this_, int* v)
	{
		*(int**)this_ = v;
		return this_;
	}

	/// <summary>
	/// Returns this_ under the base type with no offset, so the next pointer that IsLinked reads is
	/// the first word of both views.
	/// </summary>
	internal static unsafe boost.intrusive.kw* AsBase(boost.intrusive.detail.ku* this_)
	{
		return (boost.intrusive.kw*)this_;
	}
}
