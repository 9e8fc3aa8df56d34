internal partial class Module1
{
    /// <summary>
    /// Copies _Rhs into self through __ExceptionPtrCopy and returns self, the destination, so
    /// assignments can be chained.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static std.exception_ptr* ExceptionPtrAssign(std.exception_ptr* self, std.exception_ptr* _Rhs)
    {
        __ExceptionPtrCopy(self, _Rhs);
        return self;
    }

    /// <summary>
    /// Placement form: it allocates nothing and ignores size. It returns _Where, so a constructor
    /// can run on memory the caller already holds.
    /// </summary>
    internal unsafe static void* @new(ulong size, void* _Where)
    {
        return _Where;
    }

    /// <summary>
    /// Matching placement delete, and it does nothing. The construct helpers below call it from
    /// their finally blocks when a copy does not finish. The slot belongs to the caller, so there
    /// is nothing to release.
    /// </summary>
    internal unsafe static void delete(void* pointer, void* place)
    {
    }

    /// <summary>
    /// A zero count returns _First1 without calling memmove. Any other count uses memmove's return
    /// value, and memmove allows the two ranges to overlap.
    /// </summary>
    internal unsafe static sbyte* CharTraitsMove(sbyte* _First1, sbyte* _First2, ulong _Count)
    {
        sbyte* result;
        if (_Count == 0u)
        {
            result = _First1;
        }
        else
        {
            result = (sbyte*)memmove(_First1, _First2, _Count);
        }
        return result;
    }

    /// <summary>
    /// Copies exactly one byte from _Right to _Left.
    /// </summary>
    internal unsafe static void CharTraitsAssign(sbyte* _Left, sbyte* _Right)
    {
        *(_Left) = *(_Right);
    }

    /// <summary>
    /// Does nothing. The iterator constructors in this class store only a node or element pointer
    /// and ignore their container argument, so there is no parent link to record.
    /// </summary>
    internal unsafe static void IteratorBaseAdopt(std._Iterator_base0* self, void* parent)
    {
    }

    /// <summary>
    /// Does nothing. No iterator in this class keeps a registration that would need undoing.
    /// </summary>
    internal unsafe static void IteratorBaseRelease(std._Iterator_base12* self)
    {
    }

    /// <summary>
    /// Copies nothing from other and returns self, so this assignment leaves the destination's
    /// bytes unchanged.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static std.cy* CyAssign(std.cy* self, std.cy* other)
    {
        return self;
    }

    internal unsafe static void LogicErrorDestroy(std.logic_error* self)
    {
        // Only the base exception part is torn down, through ExceptionDestroy; the derived type
        // adds nothing further to release.
        ExceptionDestroy(((std.exception*)self));
    }

    /// <summary>
    /// The cast reinterprets self's address without adjusting it, so the base exception part must
    /// start at offset 0 of the object.
    /// </summary>
    internal unsafe static void RuntimeErrorDestroy(std.runtime_error* self)
    {
        ExceptionDestroy(((std.exception*)self));
    }

    /// <summary>
    /// Stores hr in the object's first four bytes and returns self so the call can be used as an
    /// expression.
    /// </summary>
    internal unsafe static ATL.CAtlException* AtlExceptionConstruct(ATL.CAtlException* self, int hr)
    {
        *(int*)self = hr;
        return self;
    }

    /// <summary>
    /// Releases the Win32 critical section stored at the start of cs. It reports 0, the COM S_OK
    /// code, whatever DeleteCriticalSection does.
    /// </summary>
    internal unsafe static int CriticalSectionTerm(ATL.CComCriticalSection* cs)
    {
        DeleteCriticalSection((_RTL_CRITICAL_SECTION*)cs);
        return 0;
    }

    /// <summary>
    /// The first eight bytes of the wrapper hold the BSTR pointer. A zero pointer gives null
    /// without any allocation.
    /// </summary>
    internal unsafe static char* BstrCopy(ATL.CComBSTR* self)
    {
        ulong bstr = *(ulong*)(void*)self;
        if (bstr == 0u)
            return null;

        // The byte length comes from SysStringByteLen, and SysAllocStringByteLen copies exactly
        // that many bytes, so embedded nulls and odd byte counts survive. The result is a new BSTR
        // that the caller must free.
        return SysAllocStringByteLen((sbyte*)(*(long*)self), SysStringByteLen((char*)bstr));
    }

    /// <summary>
    /// True only when the stored BSTR pointer is zero. An allocated but empty string gives false.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool BstrIsNull(ATL.CComBSTR* self)
    {
        return *(long*)self == 0L;
    }

    /// <summary>
    /// VariantCopy clears the destination before copying into it, and its HRESULT is passed back
    /// unchanged.
    /// </summary>
    internal unsafe static int ComVariantCopy(ATL.CComVariant* self, tagVARIANT* pSrc)
    {
        return VariantCopy((tagVARIANT*)self, pSrc);
    }

    /// <summary>
    /// Moves ownership of the handle. The value is read before h is zeroed, so self-assignment
    /// still works: with self equal to h, the handle is read, the slot is zeroed, then the handle
    /// is written back. Whatever self held before is overwritten.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static ATL.CHandle* HandleAssign(ATL.CHandle* self, ATL.CHandle* h)
    {
        void* handle = *(void**)h;
        *(long*)h = 0L;
        *(void**)self = handle;
        return self;
    }

    /// <summary>
    /// Stores h as is. The previous value in self is simply overwritten.
    /// </summary>
    internal unsafe static void HandleAttach(ATL.CHandle* self, void* h)
    {
        *(void**)self = h;
    }

    /// <summary>
    /// Hands the stored handle to the caller and leaves self holding zero, so self no longer refers
    /// to it.
    /// </summary>
    internal unsafe static void* HandleDetach(ATL.CHandle* self)
    {
        void* m_h = *(void**)self;
        *(long*)self = 0L;
        return m_h;
    }

    /// <summary>
    /// Initialises nothing and returns self.
    /// </summary>
    internal unsafe static ATL.CAtlReleaseManagedClassFactories* ReleaseManagedClassFactoriesConstruct(ATL.CAtlReleaseManagedClassFactories* self)
    {
        return self;
    }

    /// <summary>
    /// Passes the address of fyk to _atexit_m so it is run at exit.
    /// </summary>
    internal unsafe static void RegisterAtlExitHandler()
    {
        _atexit_m(&fyk);
    }

    /// <summary>
    /// Compares addresses only, so two categories are equal only when they are the same object.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool ErrorCategoryEquals(std.error_category* self, std.error_category* _Right)
    {
        return self == _Right;
    }

    /// <summary>
    /// The value is the first int stored in the object.
    /// </summary>
    internal unsafe static int ErrorCodeValue(std.error_code* self)
    {
        return *(int*)self;
    }

    /// <summary>
    /// Like ErrorCodeValue, it reads the object's first int.
    /// </summary>
    internal unsafe static int ErrorConditionValue(std.error_condition* self)
    {
        return *(int*)self;
    }

    /// <summary>
    /// Like the other exception teardowns here, only the base exception part is destroyed, and that
    /// part sits at offset 0.
    /// </summary>
    internal unsafe static void SystemErrorDestroy(std.system_error* self)
    {
        ExceptionDestroy(((std.exception*)self));
    }

    /// <summary>
    /// Same pattern: the object is reinterpreted as its base exception and passed to
    /// ExceptionDestroy.
    /// </summary>
    internal unsafe static void IosFailureDestroy(std.ios_base.failure* self)
    {
        ExceptionDestroy(((std.exception*)self));
    }

    internal unsafe static std._Ignore* IgnoreConstruct(std._Ignore* self)
    {
        return self;
    }

    /// <summary>
    /// Copies nothing and returns self.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static std.ef* EfAssign(std.ef* self, std.ef* other)
    {
        return self;
    }

    /// <summary>
    /// Forwards to gaw with the arguments true and 0.
    /// </summary>
    internal unsafe static void StringTidy(std.cz* self)
    {
        gaw(self, true, 0u);
    }

    /// <summary>
    /// The tree's first eight bytes hold its head pointer, and that pointer is copied into result
    /// as the end position. TreeLeftmost, TreeRoot and TreeRightmost all take their slots from the
    /// same head pointer.
    /// </summary>
    internal unsafe static std.bu* SetEnd(std.node_set* tree, std.bu* result)
    {
        *(long*)result = *(long*)tree;
        return result;
    }

    /// <summary>
    /// Same as the other SetEnd overload: result receives the tree's head pointer.
    /// </summary>
    internal unsafe static std.bv* SetEnd(std.node_set* tree, std.bv* result)
    {
        *(long*)result = *(long*)tree;
        return result;
    }

    /// <summary>
    /// Each tree node is 48 bytes, and its stored value begins 32 bytes in. For example, a node at
    /// address 1000 gives a value at 1032.
    /// </summary>
    internal unsafe static std.hc* SetIteratorValue(std.bv* self)
    {
        return (std.hc*)(*(long*)self + 32L);
    }

    /// <summary>
    /// Compares the two stored node addresses and nothing else.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool SetIteratorNotEqual(std.bv* self, std.bv* _Right)
    {
        return *(long*)self != *(long*)_Right;
    }

    internal unsafe static std.hk* CharAllocatorConstruct(std.hk* self)
    {
        return self;
    }

    internal unsafe static std.hm* SelectCharAllocator(std.hl* source, std.hm* result)
    {
        return result;
    }

    /// <summary>
    /// Stores the node pointer returned by gce for _Keyval in result's first slot and returns
    /// result.
    /// </summary>
    internal unsafe static std.bv* SetFind(std.node_set* tree, std.bv* result, FW.Node** _Keyval)
    {
        *(std.tree_node**)result = gce(tree, _Keyval);
        return result;
    }

    /// <summary>
    /// Returns the address of the head node's slot at offset 0, not the value held there.
    /// </summary>
    internal unsafe static std.tree_node** TreeLeftmost(std.node_set* tree)
    {
        return (std.tree_node**)(*(long*)tree);
    }

    /// <summary>
    /// Orders the two pointers by address, read as unsigned 64-bit numbers. The nodes' contents are
    /// never read, and the unsigned read keeps high addresses above low ones.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool NodeLess(std.hx* _Pred, FW.Node** _Left, FW.Node** _Right)
    {
        return *(ulong*)_Left < *(ulong*)_Right;
    }

    /// <summary>
    /// Returns result untouched and copies nothing from _Fnarg.
    /// </summary>
    internal unsafe static std.hx* SetKeyCompare(std.hh* _Fnarg, std.hx* result)
    {
        return result;
    }

    /// <summary>
    /// Stores only the node pointer. _Plist is ignored.
    /// </summary>
    internal unsafe static std.bu* SetIteratorConstruct(std.bu* self, std.tree_node* _Pnode, std.ic* _Plist)
    {
        *(std.tree_node**)self = _Pnode;
        return self;
    }

    /// <summary>
    /// The cast to std.jt* relies on the node pointer sitting at offset 0 of both iterator forms.
    /// TreeIteratorIncrement moves that pointer in place.
    /// </summary>
    internal unsafe static std.bu* SetIteratorAdvance(std.bu* self)
    {
        TreeIteratorIncrement((std.jt*)(void*)self);
        return self;
    }

    internal unsafe static std.bv* SetIteratorConstruct(std.bv* self, std.tree_node* _Pnode, std.ic* _Plist)
    {
        *(std.tree_node**)self = _Pnode;
        return self;
    }

    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool SetIteratorEquals(std.bv* self, std.bv* _Right)
    {
        // Two iterators are equal when they hold the same node address.
        return *(long*)self == *(long*)_Right;
    }

    /// <summary>
    /// Reads the node pointer held at offset 0 of the iterator.
    /// </summary>
    internal unsafe static std.tree_node* SetIteratorNode(std.jt* self)
    {
        return *(std.tree_node**)self;
    }

    /// <summary>
    /// The vector's first eight bytes hold the address of its first element, and that address
    /// becomes the iterator.
    /// </summary>
    internal unsafe static std.betweenness_vector_iterator* VectorBegin(std.betweenness_vector* vector, std.betweenness_vector_iterator* result)
    {
        *(long*)result = *(long*)vector;
        return result;
    }

    /// <summary>
    /// Does nothing. The elements are plain pointers, and the storage itself is released through
    /// BetweennessDeallocate.
    /// </summary>
    internal unsafe static void VectorDestroyRange(std.betweenness_vector* vector, FW.NodeBetweenness** _First, FW.NodeBetweenness** _Last)
    {
    }

    internal unsafe static std.kb* SelectBetweennessAllocator(std.jz* source, std.kb* result)
    {
        return result;
    }

    internal unsafe static std.kb* SelectBetweennessAllocator(std.kb* source, std.kb* result)
    {
        return result;
    }

    /// <summary>
    /// _Count is ignored. The whole block is released by the single-argument delete, whatever its
    /// size.
    /// </summary>
    internal unsafe static void BetweennessDeallocate(std.kb* allocator, FW.NodeBetweenness** _Ptr, ulong _Count)
    {
        delete(((void*)_Ptr));
    }

    internal unsafe static std.hm* CharAllocatorConstruct(std.hm* self)
    {
        return self;
    }

    /// <summary>
    /// As with the other deallocators, the count is not used.
    /// </summary>
    internal unsafe static void CharDeallocate(std.hm* allocator, sbyte* _Ptr, ulong _Count)
    {
        delete(((void*)_Ptr));
    }

    /// <summary>
    /// The stored value is the key itself, so the key's address equals the value's address.
    /// </summary>
    internal unsafe static FW.Node** SetKey(std.node_set* tree, std.hc* _Val)
    {
        return (FW.Node**)_Val;
    }

    /// <summary>
    /// The left link is the node's first field, so its address is the node's own address.
    /// </summary>
    internal unsafe static std.tree_node** TreeNodeLeft(std.tree_node* _Pnode)
    {
        return (std.tree_node**)_Pnode;
    }

    /// <summary>
    /// Same in-place step as the std.bu overload: the node pointer at offset 0 is advanced by
    /// TreeIteratorIncrement.
    /// </summary>
    internal unsafe static std.bv* SetIteratorAdvance(std.bv* self)
    {
        TreeIteratorIncrement((std.jt*)(void*)self);
        return self;
    }

    internal unsafe static std.jt* SetIteratorConstruct(std.jt* self, std.tree_node* _Pnode, std.ic* _Plist)
    {
        *(std.tree_node**)self = _Pnode;
        return self;
    }

    /// <summary>
    /// This is the same limit BetweennessAllocate checks, so any count that passes this size check
    /// also passes that allocator's overflow test.
    /// </summary>
    internal unsafe static ulong VectorMaxSize(std.betweenness_vector* vector)
    {
        return 2305843009213693951u;
    }

    /// <summary>
    /// Same as the other BetweennessDeallocate overload: count is unused and the block goes to
    /// delete.
    /// </summary>
    internal unsafe static void BetweennessDeallocate(std.ka* _Al, FW.NodeBetweenness** _Ptr, ulong count)
    {
        delete(((void*)_Ptr));
    }

    internal unsafe static std.kb* BetweennessAllocatorConstruct(std.kb* self)
    {
        return self;
    }

    /// <summary>
    /// Copies nothing from _Right and returns self.
    /// </summary>
    internal unsafe static std.kb* BetweennessAllocatorConstruct(std.kb* self, std.ka* _Right)
    {
        return self;
    }

    /// <summary>
    /// A count above 2305843009213693951, which is (2^64 - 1) / 8, is rejected before multiplying,
    /// so _Count * 8 never wraps: that limit times 8 is 18446744073709551608. A rejected or failed
    /// allocation leaves _Ptr null and goes to ThrowBadAlloc(). A zero count returns null without
    /// calling ThrowBadAlloc().
    /// </summary>
    internal unsafe static FW.NodeBetweenness** BetweennessAllocate(std.kb* allocator, ulong _Count)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            if (_Count <= 2305843009213693951u)
                _Ptr = @new(_Count * 8u);

            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (FW.NodeBetweenness**)_Ptr;
    }

    /// <summary>
    /// Copies nothing from _Al and returns self.
    /// </summary>
    internal unsafe static std.ka* BetweennessAllocatorCopy(std.ka* self, std.ka* _Al)
    {
        return self;
    }

    /// <summary>
    /// Stores _Parg as the current element address and ignores _Pvector.
    /// </summary>
    internal unsafe static std.betweenness_vector_iterator* VectorIteratorConstruct(std.betweenness_vector_iterator* self, FW.NodeBetweenness** _Parg, std._Container_base0* _Pvector)
    {
        *(FW.NodeBetweenness***)self = _Parg;
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static std.hk* CharAllocatorConstruct(std.hk* self, std.hk* other)
    {
        return self;
    }

    internal unsafe static void CharDeallocate(std.hk* allocator, sbyte* _Ptr, ulong count)
    {
        delete(((void*)_Ptr));
    }

    /// <summary>
    /// Returns the address of the head node's slot at offset 16.
    /// </summary>
    internal unsafe static std.tree_node** TreeRightmost(std.node_set* tree)
    {
        return (std.tree_node**)(*(long*)tree + 16L);
    }

    /// <summary>
    /// Returns the address of the head node's slot at offset 8. For example, a head at address 2000
    /// gives 2008; the leftmost slot is at 2000 and the rightmost at 2016.
    /// </summary>
    internal unsafe static std.tree_node** TreeRoot(std.node_set* tree)
    {
        return (std.tree_node**)(*(long*)tree + 8L);
    }

    internal unsafe static std.ly* SelectNodeAllocator(std.ib* source, std.ly* result)
    {
        return result;
    }

    /// <summary>
    /// The count is unused, and the node block is freed as a whole.
    /// </summary>
    internal unsafe static void NodeDeallocate(std.ly* allocator, std.tree_node* _Ptr, ulong _Count)
    {
        delete(((void*)_Ptr));
    }

    internal unsafe static std.ka* SelectBetweennessAllocator(std.ka* _Al, std.ka* result)
    {
        return result;
    }

    internal unsafe static std.ka* BetweennessAllocatorConstruct(std.ka* self)
    {
        return self;
    }

    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static std.ka* BetweennessAllocatorConstruct(std.ka* self, std.ka* other)
    {
        return self;
    }

    internal unsafe static FW.NodeBetweenness** BetweennessAllocate(std.ka* _Al, ulong _Count)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            if (_Count <= 2305843009213693951u)
                _Ptr = @new(_Count * 8u);

            if (_Ptr == null)
            {
                // The null return is reached only if ThrowBadAlloc returns.
                ThrowBadAlloc();
                return null;
            }
        }

        return (FW.NodeBetweenness**)_Ptr;
    }

    internal unsafe static ulong BetweennessAllocatorMaxSize(std.kb* allocator)
    {
        return 2305843009213693951u;
    }

    /// <summary>
    /// Copies nothing from other and returns self.
    /// </summary>
    [global::System.Runtime.CompilerServices.SpecialName]
    internal unsafe static std.lm* LmAssign(std.lm* self, std.lm* other)
    {
        return self;
    }

    /// <summary>
    /// One less than ulong.MaxValue, which is what CharAllocatorMaxSize returns.
    /// </summary>
    internal unsafe static ulong StringMaxSize(std.cz* self)
    {
        return 18446744073709551614u;
    }

    internal unsafe static std.ly* NodeAllocatorConstruct(std.ly* self)
    {
        return self;
    }

    /// <summary>
    /// Like the std.ly overload, it ignores count and passes the node to delete.
    /// </summary>
    internal unsafe static void NodeDeallocate(std.me* allocator, std.tree_node* _Ptr, ulong count)
    {
        delete(((void*)_Ptr));
    }

    internal unsafe static ulong BetweennessAllocatorMaxSize(std.ka* _Al)
    {
        return 2305843009213693951u;
    }

    /// <summary>
    /// Elements are one byte each, so _Count is the byte size and cannot overflow. There is no cap,
    /// unlike the pointer and node allocators. A zero count returns null without calling
    /// ThrowBadAlloc().
    /// </summary>
    internal unsafe static sbyte* CharAllocate(std.hm* _Al, ulong _Count)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            _Ptr = @new(_Count);
            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (sbyte*)_Ptr;
    }

    internal unsafe static ulong CharAllocatorMaxSize(std.hm* _Al)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Returns the same pointer it was given, with nothing initialised.
    /// </summary>
    internal unsafe static std.me* NodeAllocatorConstruct(std.me* _Al)
    {
        return _Al;
    }

    internal unsafe static ulong BetweennessAllocatorTraitsMaxSize(std.ka* _Al)
    {
        return 2305843009213693951u;
    }

    /// <summary>
    /// Same behaviour as the std.hm overload: one byte per element, no cap, and null on a zero
    /// count.
    /// </summary>
    internal unsafe static sbyte* CharAllocate(std.hk* _Al, ulong _Count)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            _Ptr = @new(_Count);
            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (sbyte*)_Ptr;
    }

    internal unsafe static ulong CharAllocatorMaxSize(std.hk* _Al)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Each tree node takes 48 bytes. The cap 384307168202282325 is the largest count whose product
    /// fits in 64 bits: times 48 it gives 18446744073709551600. Larger counts leave _Ptr null and
    /// reach ThrowBadAlloc(). A zero count returns null with no allocation.
    /// </summary>
    internal unsafe static std.tree_node* NodeAllocate(std.ly* _Al, ulong _Count)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            if (_Count <= 384307168202282325u)
                _Ptr = @new(_Count * 48u);

            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (std.tree_node*)_Ptr;
    }

    internal unsafe static ulong CharAllocatorTraitsMaxSize(std.hk* allocator)
    {
        return ulong.MaxValue;
    }

    /// <summary>
    /// Same behaviour and cap as the std.ly overload of NodeAllocate.
    /// </summary>
    internal unsafe static std.tree_node* NodeAllocate(std.me* _Al, ulong _Count)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            if (_Count <= 384307168202282325u)
                _Ptr = @new(_Count * 48u);

            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (std.tree_node*)_Ptr;
    }

    /// <summary>
    /// Writes the eight-byte pointer held at _V0 into the slot at _Ptr; a null _Ptr skips the
    /// write. _status is set only after the write, so the finally block calls placement delete only
    /// on an unfinished copy. Because that delete is empty, the slot is left as it was.
    /// </summary>
    internal unsafe static void CharPointerConstruct(std.hm* _Al, sbyte** _Ptr, sbyte** _V0)
    {
        sbyte** place = _Ptr;
        var _status = false;
        try
        {
            if (_Ptr != null)
                *(long*)_Ptr = *(long*)_V0;

            _status = true;
        }
        finally
        {
            if (!_status)
                delete((void*)place, (void*)_Ptr);
        }
    }

    /// <summary>
    /// Does nothing, because a pointer slot needs no teardown.
    /// </summary>
    internal unsafe static void CharPointerDestroy(std.hm* allocator, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// Moving a pointer is copying its address, so _Val is returned as is.
    /// </summary>
    internal unsafe static sbyte* MoveChar(sbyte* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// Does nothing. The elements are plain pointers.
    /// </summary>
    internal unsafe static void DestroyBetweennessRange(FW.NodeBetweenness** _First, FW.NodeBetweenness** _Last, std.kb* _Al)
    {
    }

    /// <summary>
    /// A three-step swap through a temporary. When both arguments are the same address, the byte
    /// ends up unchanged.
    /// </summary>
    internal unsafe static void SwapChar(sbyte* _Left, sbyte* _Right)
    {
        var _Tmp = *(_Left);
        *(_Left) = *(_Right);
        *(_Right) = _Tmp;
    }

    internal unsafe static std.hc* MoveValue(std.hc* _Val)
    {
        // Returns the same address it was given.
        return _Val;
    }

    internal unsafe static void NodeValueDestroy(std.ly* allocator, std.hc* _Ptr)
    {
    }

    /// <summary>
    /// The stored value is a node pointer at the same address, so the cast alone gives it its
    /// FW.Node** view.
    /// </summary>
    internal unsafe static FW.Node** ValueAsNode(std.hc* _Val)
    {
        return (FW.Node**)_Val;
    }

    internal unsafe static std.tree_node** MoveNodePointer(std.tree_node** _Val)
    {
        return _Val;
    }

    internal unsafe static void NodePointerDestroy(std.ly* allocator, std.tree_node** _Ptr)
    {
    }

    /// <summary>
    /// typeHint is never read. It only selects this overload, and the cap and failure handling
    /// match the other BetweennessAllocate overloads.
    /// </summary>
    internal unsafe static FW.NodeBetweenness** BetweennessAllocate(ulong _Count, FW.NodeBetweenness** typeHint)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            if (_Count <= 2305843009213693951u)
                _Ptr = @new(_Count * 8u);

            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (FW.NodeBetweenness**)_Ptr;
    }

    /// <summary>
    /// Same pattern as CharPointerConstruct, applied to a tree_node pointer slot: copy when _Ptr is
    /// set, and call the empty placement delete only if the copy did not finish.
    /// </summary>
    internal unsafe static void NodePointerConstruct(std.ly* _Al, std.tree_node** _Ptr, std.tree_node** _V0)
    {
        std.tree_node** place = _Ptr;
        var _status = false;
        try
        {
            if (_Ptr != null)
                *(long*)_Ptr = *(long*)_V0;

            _status = true;
        }
        finally
        {
            if (!_status)
                delete((void*)place, (void*)_Ptr);
        }
    }

    /// <summary>
    /// typeHint is never read. Otherwise this matches the other CharAllocate overloads: no cap, and
    /// null on a zero count.
    /// </summary>
    internal unsafe static sbyte* CharAllocate(ulong _Count, sbyte* typeHint)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            _Ptr = @new(_Count);
            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (sbyte*)_Ptr;
    }

    /// <summary>
    /// typeHint is never read. It uses the same 48-byte sizing and the same cap as the other
    /// NodeAllocate overloads.
    /// </summary>
    internal unsafe static std.tree_node* NodeAllocate(ulong _Count, std.tree_node* typeHint)
    {
        void* _Ptr = null;
        if (_Count != 0u)
        {
            if (_Count <= 384307168202282325u)
                _Ptr = @new(_Count * 48u);

            if (_Ptr == null)
            {
                ThrowBadAlloc();
                return null;
            }
        }

        return (std.tree_node*)_Ptr;
    }

    /// <summary>
    /// Identity forwarding: the argument comes back unchanged.
    /// </summary>
    internal unsafe static FW.Node** ForwardNode(FW.Node** _Arg)
    {
        return _Arg;
    }

    internal unsafe static FW.Edge** ForwardEdge(FW.Edge** _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.nk* ForwardNk(std.nk* _Arg)
    {
        return _Arg;
    }

    internal unsafe static std.bu* ForwardSetIterator(std.bu* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Returns the tag it was given and ignores iterator.
    /// </summary>
    internal unsafe static global::std.bidirectional_iterator_tag* IteratorCategory(global::std.bidirectional_iterator_tag* tag,
                                                                                    std.bu* iterator)
    {
        return tag;
    }

    /// <summary>
    /// Always passes a default _Nonscalar_ptr_iterator_tag, which selects the overload of
    /// UninitializedMoveByCategory that takes that tag.
    /// </summary>
    internal unsafe static FW.NodeBetweenness** UninitializedMove(std.betweenness_vector_iterator _First, std.betweenness_vector_iterator _Last, FW.NodeBetweenness** _Dest,
                                                                  std.kb* _Al)
    {
        global::std._Nonscalar_ptr_iterator_tag _Itag = default(global::std._Nonscalar_ptr_iterator_tag);
        return UninitializedMoveByCategory(_First, _Last, _Dest, _Al, _Itag);
    }

    /// <summary>
    /// A range of raw element pointers yields the scalar tag. The overload taking an iterator and a
    /// pointer yields the nonscalar one instead.
    /// </summary>
    internal unsafe static global::std._Scalar_ptr_iterator_tag PointerCategory(FW.NodeBetweenness** first, FW.NodeBetweenness** last)
    {
        return default(global::std._Scalar_ptr_iterator_tag);
    }

    internal unsafe static sbyte** ForwardCharPointer(sbyte** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same pattern as the std.hm overload, for allocators of type std.hk.
    /// </summary>
    internal unsafe static void CharPointerConstruct(std.hk* _Al, sbyte** _Ptr, sbyte** _V0)
    {
        sbyte** place = _Ptr;
        var _status = false;
        try
        {
            if (_Ptr != null)
                *(long*)_Ptr = *(long*)_V0;

            _status = true;
        }
        finally
        {
            if (!_status)
                delete((void*)place, (void*)_Ptr);
        }
    }

    internal unsafe static void CharPointerDestroy(std.hk* _Al, sbyte** _Ptr)
    {
    }

    /// <summary>
    /// The tagged form does nothing either, because the elements are plain pointers.
    /// </summary>
    internal unsafe static void DestroyBetweennessRange(FW.NodeBetweenness** _First, FW.NodeBetweenness** _Last, std.kb* _Al,
                                                        std._Scalar_ptr_iterator_tag category)
    {
    }

    internal unsafe static sbyte* ForwardChar(sbyte* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void NodeValueDestroy(std.me* _Al, std.hc* _Ptr)
    {
    }

    internal unsafe static std.bu* MoveSetIterator(std.bu* _Arg)
    {
        return _Arg;
    }

    internal unsafe static void NodePointerDestroy(std.me* _Al, std.tree_node** _Ptr)
    {
    }

    internal unsafe static std.tree_node** ForwardNodePointer(std.tree_node** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same guarded copy as the std.ly overload of NodePointerConstruct.
    /// </summary>
    internal unsafe static void NodePointerConstruct(std.me* _Al, std.tree_node** _Ptr, std.tree_node** _V0)
    {
        std.tree_node** place = _Ptr;
        var _status = false;
        try
        {
            if (_Ptr != null)
                *(long*)_Ptr = *(long*)_V0;

            _status = true;
        }
        finally
        {
            if (!_status)
                delete((void*)place, (void*)_Ptr);
        }
    }

    /// <summary>
    /// The node block is freed as a whole. The value destroy helpers for nodes here do nothing, so
    /// no separate value teardown step comes first.
    /// </summary>
    internal unsafe static void TreeFreeNode(std.node_set* tree, std.tree_node* _Newnode)
    {
        delete(((void*)_Newnode));
    }

    /// <summary>
    /// Same release as the node_set overload: delete on the node address.
    /// </summary>
    internal unsafe static void TreeFreeNode(std.hj* tree, std.tree_node* _Pnode)
    {
        delete(((void*)_Pnode));
    }

    /// <summary>
    /// Moves the node pointer at offset 0 backwards in place through TreeIteratorDecrement.
    /// </summary>
    internal unsafe static std.bu* SetIteratorRetreat(std.bu* self)
    {
        TreeIteratorDecrement(((std.jt*)self));
        return self;
    }

    internal unsafe static std.bv* SetIteratorRetreat(std.bv* self)
    {
        TreeIteratorDecrement(((std.jt*)self));
        return self;
    }

    internal unsafe static std.hc* ForwardValue(std.hc* _Arg)
    {
        return _Arg;
    }

    internal unsafe static bool* ForwardBool(bool* _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// An iterator paired with a pointer yields the nonscalar tag.
    /// </summary>
    internal unsafe static global::std._Nonscalar_ptr_iterator_tag PointerCategory(std.betweenness_vector_iterator* iterator, FW.NodeBetweenness*** pointer)
    {
        return default(global::std._Nonscalar_ptr_iterator_tag);
    }

    /// <summary>
    /// Same guarded pointer copy as CharPointerConstruct.
    /// </summary>
    internal unsafe static void CharPointerTraitsConstruct(std.hk* _Al, sbyte** _Ptr, sbyte** _V0)
    {
        sbyte** place = _Ptr;
        var _status = false;
        try
        {
            if (_Ptr != null)
                *(long*)_Ptr = *(long*)_V0;

            _status = true;
        }
        finally
        {
            if (!_status)
                delete((void*)place, (void*)_Ptr);
        }
    }

    internal unsafe static void CharPointerTraitsDestroy(std.hk* allocator, sbyte** _Ptr)
    {
    }

    internal unsafe static void NodeValueTraitsDestroy(std.me* allocator, std.hc* _Ptr)
    {
    }

    internal unsafe static void NodePointerTraitsDestroy(std.me* allocator, std.tree_node** _Ptr)
    {
    }

    /// <summary>
    /// Same guarded pointer copy as the other NodePointerConstruct forms.
    /// </summary>
    internal unsafe static void NodePointerTraitsConstruct(std.me* _Al, std.tree_node** _Ptr, std.tree_node** _V0)
    {
        std.tree_node** place = _Ptr;
        var _status = false;
        try
        {
            if (_Ptr != null)
                *(long*)_Ptr = *(long*)_V0;

            _status = true;
        }
        finally
        {
            if (!_status)
                delete((void*)place, (void*)_Ptr);
        }
    }

    /// <summary>
    /// Matches the cap that NodeAllocate checks for 48-byte nodes.
    /// </summary>
    internal unsafe static ulong SetMaxSize(std.node_set* tree)
    {
        return 384307168202282325u;
    }

    /// <summary>
    /// The iterator's only field is the element address, which is returned as is.
    /// </summary>
    internal unsafe static FW.NodeBetweenness** VectorIteratorValue(std.betweenness_vector_iterator* self)
    {
        return *(FW.NodeBetweenness***)self;
    }

    /// <summary>
    /// Steps one eight-byte element forward. For example, address 1000 becomes 1008.
    /// </summary>
    internal unsafe static std.betweenness_vector_iterator* VectorIteratorIncrement(std.betweenness_vector_iterator* self)
    {
        *(long*)self = *(long*)self + 8L;
        return self;
    }

    /// <summary>
    /// Compares the two stored element addresses.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool VectorIteratorNotEqual(global::std.betweenness_vector_iterator* self, std.betweenness_vector_iterator* _Right)
    {
        return *(long*)self != *(long*)_Right;
    }

    internal unsafe static ulong NodeAllocatorMaxSize(std.ly* allocator)
    {
        return 384307168202282325u;
    }

    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool VectorIteratorEquals(global::std.betweenness_vector_iterator* self, std.betweenness_vector_iterator* _Right)
    {
        return *(long*)self == *(long*)_Right;
    }

    internal unsafe static ulong NodeAllocatorMaxSize(std.me* _Al)
    {
        return 384307168202282325u;
    }

    /// <summary>
    /// Performs no check and returns without effect.
    /// </summary>
    internal unsafe static void VectorIteratorCheck(std.betweenness_vector_iterator* self, std.betweenness_vector_iterator* other)
    {
    }

    internal unsafe static ulong NodeAllocatorTraitsMaxSize(std.me* allocator)
    {
        return 384307168202282325u;
    }

    /// <summary>
    /// Returns _Node whatever value holds.
    /// </summary>
    internal unsafe static std.tree_node* TreeSelectNode(std.node_set* tree, std.tree_node* _Node, std.hc* value)
    {
        return _Node;
    }

    /// <summary>
    /// Copies one element pointer into the slot when _Ptr is non-null. There is no try or finally
    /// here, unlike the char and node constructors.
    /// </summary>
    internal unsafe static void BetweennessConstruct(std.kb* allocator, FW.NodeBetweenness** _Ptr, FW.NodeBetweenness** _V0)
    {
        if (_Ptr != null)
            *(long*)_Ptr = *(long*)_V0;
    }

    internal unsafe static void BetweennessDestroy(std.kb* allocator, FW.NodeBetweenness** _Ptr)
    {
    }

    internal unsafe static FW.NodeBetweenness** ForwardBetweenness(FW.NodeBetweenness** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Same guarded eight-byte copy as the std.kb overload.
    /// </summary>
    internal unsafe static void BetweennessConstruct(std.ka* _Al, FW.NodeBetweenness** _Ptr, FW.NodeBetweenness** _V0)
    {
        if (_Ptr != null)
            *(long*)_Ptr = *(long*)_V0;
    }

    internal unsafe static void BetweennessDestroy(std.ka* _Al, FW.NodeBetweenness** _Ptr)
    {
    }

    /// <summary>
    /// Same guarded eight-byte copy as BetweennessConstruct.
    /// </summary>
    internal unsafe static void BetweennessTraitsConstruct(std.ka* allocator, FW.NodeBetweenness** _Ptr, FW.NodeBetweenness** _Val)
    {
        if (_Ptr != null)
            *(long*)_Ptr = *(long*)_Val;
    }

    internal unsafe static void BetweennessTraitsDestroy(std.ka* allocator, FW.NodeBetweenness** _Ptr)
    {
    }

    internal unsafe static FW.Node** PassNode(FW.Node** _Arg)
    {
        return _Arg;
    }

    internal unsafe static FW.Edge** PassEdge(FW.Edge** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Compares the two ints by value, not by address.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool IntEquals(int* _Left, int* _Right)
    {
        return *_Left == *_Right;
    }

    /// <summary>
    /// Returns the constant -1.
    /// </summary>
    internal static int NoIndex()
    {
        return -1;
    }

    internal unsafe static Timer* TimerConstruct(Timer* self)
    {
        TimerImpl* memory = (TimerImpl*)@new(448u);
        bool constructed = false;
        TimerImpl* impl;
        try
        {
            if (memory != null)
                impl = TimerImplConstruct(memory, true);
            else
                impl = null;

            constructed = true;
        }
        finally
        {
            // constructed is still false only if TimerImplConstruct threw. In that case the raw
            // block is freed and the exception goes on, so self is never written.
            if (!constructed)
                delete(memory);
        }

        *(TimerImpl**)self = impl;
        return self;
    }

    /// <summary>
    /// Same allocate, construct and store sequence as the default TimerConstruct, except that name_
    /// and print_erg are passed on to TimerImplConstruct.
    /// </summary>
    internal unsafe static Timer* TimerConstruct(Timer* self, sbyte* name_, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)] bool print_erg)
    {
        TimerImpl* memory = (TimerImpl*)@new(448u);
        bool constructed = false;
        TimerImpl* impl;
        try
        {
            if (memory != null)
                impl = TimerImplConstruct(memory, name_, print_erg);
            else
                impl = null;

            constructed = true;
        }
        finally
        {
            if (!constructed)
                delete(memory);
        }

        *(TimerImpl**)self = impl;
        return self;
    }

    /// <summary>
    /// The impl is torn down by TimerImplDestroy and then freed. The pointer is zeroed afterwards,
    /// so a second call finds null and does nothing.
    /// </summary>
    internal unsafe static void TimerDestroy(Timer* self)
    {
        TimerImpl* impl = *(TimerImpl**)self;
        if (impl != null)
        {
            TimerImplDestroy(impl);
            delete(impl);
        }
        *(long*)self = 0L;
    }

    /// <summary>
    /// Bit 0 of flags decides whether the memory is freed after TimerImplDestroy runs. For example,
    /// flags 1 destroys and frees; flags 0 or 2 only destroys, because 2 AND 1 is 0. self is
    /// returned either way.
    /// </summary>
    internal unsafe static void* DeletingDestroy(TimerImpl* self, uint flags)
    {
        TimerImplDestroy(self);
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Forwards through the impl pointer stored at offset 0 of self. TimerConstruct must have run
    /// first to set that pointer.
    /// </summary>
    internal unsafe static void TimerStart(Timer* self)
    {
        TimerImplStart(*(TimerImpl**)self);
    }

    /// <summary>
    /// Passes percent through unchanged to TimerImplSetProgress on the stored impl.
    /// </summary>
    internal unsafe static void TimerSetProgress(Timer* self, float percent)
    {
        TimerImplSetProgress(*(TimerImpl**)self, percent);
    }

    /// <summary>
    /// Returns TimerImplGetElapsed's result for the stored impl unchanged.
    /// </summary>
    internal unsafe static uint TimerGetElapsed(Timer* self)
    {
        return TimerImplGetElapsed(*(TimerImpl**)self);
    }

    internal unsafe static void ReleaseUm(std.um* self)
    {
    }

    /// <summary>
    /// Returns float.MaxValue, the largest finite float.
    /// </summary>
    internal static float FloatMax()
    {
        return float.MaxValue;
    }

    /// <summary>
    /// Passes the address of gjy to _atexit_m so it is run at exit.
    /// </summary>
    internal unsafe static void RegisterStaticExitHandler()
    {
        _atexit_m(&gjy);
    }

    /// <summary>
    /// Ignores pointer and returns self. DummyConstPtrGet returns null whatever was passed here.
    /// </summary>
    internal unsafe static boost.intrusive.detail.dummy_constptr* DummyConstPtrConstruct(boost.intrusive.detail.dummy_constptr* self, void* pointer)
    {
        return self;
    }

    internal unsafe static void* DummyConstPtrGet(boost.intrusive.detail.dummy_constptr* self)
    {
        return null;
    }

    internal unsafe static void NodeBetweennessDestroy(FW.NodeBetweenness* self)
    {
    }

    internal unsafe static void NodePositionDestroy(FW.NodePosition* self)
    {
    }

    /// <summary>
    /// Reads each node's leading 64-bit field and narrows it to int for the integer overload. For
    /// example, 7 stays 7, while 4294967303 (2^32 + 7) also becomes 7.
    /// </summary>
    internal unsafe static void GetPath(FW.Graph* graph, FW.Node* pFrom, FW.Node* pTo, std.edge_vector* result)
    {
        GetPath(graph, (int)(*(long*)pFrom), (int)(*(long*)pTo), result);
    }

    /// <summary>
    /// Same narrowing of the leading node field as GetPath. The float result is passed back
    /// unchanged from GetDistance(FW.Graph*, int, int).
    /// </summary>
    internal unsafe static float GetDistance(FW.Graph* graph, FW.Node* pFrom, FW.Node* pTo)
    {
        return GetDistance(graph, (int)(*(long*)pFrom), (int)(*(long*)pTo));
    }

    /// <summary>
    /// Runs gry on the vector, then frees its memory only when bit 0 of flags is set.
    /// </summary>
    internal unsafe static void* DeletingDestroy(std.int_vector* self, uint flags)
    {
        gry(self);
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Same bit-0 rule, with gsf as the teardown step.
    /// </summary>
    internal unsafe static void* DeletingDestroy(std.float_vector* self, uint flags)
    {
        gsf(self);
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// NodeDestroy always runs first. The memory is freed only when flags has bit 0 set.
    /// </summary>
    internal unsafe static void* DeletingDestroy(FW.Node* self, uint flags)
    {
        NodeDestroy(self);
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// TimerDestroy frees the impl first, and the bit-0 test then decides whether the Timer's own
    /// memory is freed.
    /// </summary>
    internal unsafe static void* DeletingDestroy(Timer* self, uint flags)
    {
        TimerDestroy(self);
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return (void*)self;
    }

    /// <summary>
    /// There is no teardown step for this type. Only the bit-0 test decides whether the memory is
    /// freed.
    /// </summary>
    internal unsafe static void* DeletingDestroy(FW.NodePosition* self, uint flags)
    {
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// Like the NodePosition overload, the only work is freeing the memory when bit 0 is set.
    /// </summary>
    internal unsafe static void* DeletingDestroy(FW.NodeBetweenness* self, uint flags)
    {
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    /// <summary>
    /// GraphDestroy always runs, and the memory is freed only when bit 0 of flags is set.
    /// </summary>
    internal unsafe static void* DeletingDestroy(FW.Graph* self, uint flags)
    {
        GraphDestroy(self);
        if ((flags & 1u) != 0)
        {
            delete(self);
        }
        return self;
    }

    internal unsafe static void VectorDestroy(std.node_vector* self)
    {
        gqf(self);
    }

    internal unsafe static std.node_vector_iterator* VectorBegin(std.node_vector* vector, std.node_vector_iterator* result)
    {
        *(long*)result = *(long*)vector;
        return result;
    }

    /// <summary>
    /// Computes the element address as the first-element address plus _Pos times 8, with no bounds
    /// check. For example, base 1000 and _Pos 3 give 1024.
    /// </summary>
    internal unsafe static FW.Node** VectorAt(std.node_vector* self, ulong _Pos)
    {
        return (FW.Node**)((long)(_Pos * 8u) + *(long*)self);
    }

    internal unsafe static void VectorDestroy(std.edge_vector* self)
    {
        gqo(self);
    }

    internal unsafe static std.edge_vector_iterator* VectorBegin(std.edge_vector* vector, std.edge_vector_iterator* result)
    {
        *(long*)result = *(long*)vector;
        return result;
    }

    /// <summary>
    /// Uses the same eight-byte stride as the node vector.
    /// </summary>
    internal unsafe static FW.Edge** VectorAt(std.edge_vector* self, ulong _Pos)
    {
        return (FW.Edge**)((long)(_Pos * 8u) + *(long*)self);
    }

    internal unsafe static void VectorDestroy(std.gu* self)
    {
        gqw(self);
    }

    /// <summary>
    /// Uses the same eight-byte stride: the elements are pointers.
    /// </summary>
    internal unsafe static std.int_vector** VectorAt(std.gu* self, ulong _Pos)
    {
        return (std.int_vector**)((long)(_Pos * 8u) + *(long*)self);
    }

    internal unsafe static void VectorDestroy(std.gv* self)
    {
        gre(self);
    }

    internal unsafe static std.float_vector** VectorAt(std.gv* self, ulong _Pos)
    {
        return (std.float_vector**)((long)(_Pos * 8u) + *(long*)self);
    }

    /// <summary>
    /// True when the object's first eight bytes are zero.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool HeapEmpty(boost.heap.gw* self)
    {
        return *(long*)self == 0L;
    }

    internal unsafe static void VectorDestroy(std.int_vector* self)
    {
        gry(self);
    }

    internal unsafe static std.int_vector_iterator* VectorBegin(std.int_vector* vector, std.int_vector_iterator* result)
    {
        *(long*)result = *(long*)vector;
        return result;
    }

    internal unsafe static void VectorDestroy(std.float_vector* self)
    {
        gsf(self);
    }

    /// <summary>
    /// float elements are four bytes wide. For example, base 1000 and _Pos 3 give 1012.
    /// </summary>
    internal unsafe static float* VectorAt(std.float_vector* self, ulong _Pos)
    {
        return (float*)((long)(_Pos * 4u) + *(long*)self);
    }

    /// <summary>
    /// A default iterator holds a null address, so two default iterators compare equal.
    /// </summary>
    internal unsafe static std.edge_vector_iterator* VectorIteratorConstruct(std.edge_vector_iterator* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal unsafe static FW.Edge** VectorIteratorValue(std.edge_vector_iterator* self)
    {
        return *(FW.Edge***)self;
    }

    /// <summary>
    /// Compares the first eight bytes of each object.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool VectorIteratorNotEqual(std.ha* self, std.ha* _Right)
    {
        return *(long*)self != *(long*)_Right;
    }

    internal unsafe static std.node_vector_iterator* VectorIteratorConstruct(std.node_vector_iterator* self)
    {
        *(long*)self = 0L;
        return self;
    }

    internal unsafe static FW.Node** VectorIteratorValue(std.node_vector_iterator* self)
    {
        return *(FW.Node***)self;
    }

    /// <summary>
    /// Same eight-byte comparison as the std.ha overload.
    /// </summary>
    [return:
     global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]
    internal unsafe static bool VectorIteratorNotEqual(std.hb* self, std.hb* _Right)
    {
        return *(long*)self != *(long*)_Right;
    }

    /// <summary>
    /// The default set iterator holds a null node pointer.
    /// </summary>
    internal unsafe static std.bu* SetIteratorConstruct(std.bu* self)
    {
        *(long*)self = 0L;
        return self;
    }

    /// <summary>
    /// Same 32-byte offset to the stored value as the std.bv overload.
    /// </summary>
    internal unsafe static std.hc* SetIteratorValue(std.bu* self)
    {
        return (std.hc*)(*(long*)self + 32L);
    }

    /// <summary>
    /// Returns the address 16 bytes past the pointer held in the object's first eight bytes.
    /// </summary>
    internal unsafe static std.gy* HeapChildren(boost.heap.detail.bo* self)
    {
        return (std.gy*)(*(long*)self + 16L);
    }

    internal unsafe static std.int_vector_iterator* VectorIteratorConstruct(std.int_vector_iterator* self)
    {
        *(long*)self = 0L;
        return self;
    }

    /// <summary>
    /// Returns the element address held by the iterator.
    /// </summary>
    internal unsafe static int* VectorIteratorValue(std.int_vector_iterator* self)
    {
        return *(int**)self;
    }
}
