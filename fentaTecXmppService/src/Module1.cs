using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

internal partial class Module1
{
	/// <summary>
	/// Two-argument delete with an empty body: it frees nothing, so when AssignPointerHolder's copy
	/// throws, no memory is released.
	/// </summary>
	internal static unsafe void delete(void* pointer, void* place)
	{
	}

	/// <summary>
	/// Reports success (0) without doing any initialization work.
	/// </summary>
	internal static int _AfxInitManaged()
	{
		return 0;
	}

	internal static unsafe sbyte* RuntimeErrorMessage(std.runtime_error* self)
	{
		// Returns the character data of the string held 12 bytes into the runtime_error object.
		// The pointer refers into that object's own string, so it is usable only while the
		// exception object is alive.
		return GetStringData((std.StdString*)((int)self + 12));
	}

	internal static unsafe void RegisterExitHandler()
	{
		// Adds OnProcessExit to the CRT's managed atexit list so that it runs at process shutdown.
		// Each call adds another registration.
		_atexit_m((delegate*<void>)(&OnProcessExit));
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreTreeIteratorsDifferent(std.TreeContainerBase.TreeIterator* self, std.TreeContainerBase.TreeIterator* _Right)
	{
		// The first word of a checked iterator holds its owning container and the second word
		// holds its position.
		uint container = (uint)(*(int*)self);
		// A null container, or two iterators from different containers, cannot be compared, so the
		// CRT invalid-parameter handler is called. If that handler returns, the position
		// comparison below still runs.
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		// Returns true when the positions differ. For example, positions 0x100 and 0x120 in the
		// same container give true, and equal positions give false.
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	internal static unsafe void FreeListNode(std.ListAllocator* self, std.ListNodeAllocator._Node* _Ptr, uint count)
	{
		// The count argument is ignored, and the node is released with the single-object delete
		// whatever count was passed.
		delete((void*)_Ptr);
	}

	/// <summary>
	/// Serialization, validation and dumping are no-ops for these objects.
	/// </summary>
	internal static unsafe void SerializeObject(CObject* self, CArchive* ar)
	{
	}

	internal static unsafe void AssertValidObject(CObject* self)
	{
	}

	internal static unsafe void DumpObject(CObject* self, CDumpContext* dc)
	{
	}

	internal static unsafe void DisposeMultiplicativeGroup(CryptoPP.GroupArithmetic.MultiplicativeGroupT* self)
	{
	}

	internal static unsafe void FinalizeBerSequenceDecoder(CryptoPP.BERSequenceDecoder* self)
	{
		// Tearing down a sequence decoder means calling the general BER decoder teardown on the
		// same pointer. This relies on the sequence decoder starting with a general decoder, and
		// the encoder, pool, Rijndael and mode helpers below follow the same pattern.
		FinalizeBerGeneralDecoder((CryptoPP.BERGeneralDecoder*)self);
	}

	internal static unsafe void FinalizeDerSequenceEncoder(CryptoPP.DERSequenceEncoder* self)
	{
		FinalizeDerGeneralEncoder((CryptoPP.DERGeneralEncoder*)self);
	}

	internal static unsafe void FinalizeAutoSeededRandomPool(CryptoPP.AutoSeededRandomPool* self)
	{
		FinalizeRandomPool((CryptoPP.RandomPool*)self);
	}

	internal static unsafe void FinalizeRijndaelEncryptor(CryptoPP.RijndaelEncryptor* self)
	{
		FinalizeRijndaelBase((CryptoPP.Rijndael.Base*)self);
	}

	internal static unsafe void FinalizeBlockCipherMode(CryptoPP.BlockCipherMode* self)
	{
		FinalizeBlockOrientedCipherMode((CryptoPP.BlockOrientedCipherModeBase*)self);
	}

	internal static unsafe void FinalizeRijndaelDecryptor(CryptoPP.RijndaelDecryptor* self)
	{
		FinalizeRijndaelBase((CryptoPP.Rijndael.Base*)self);
	}

	internal static unsafe void FinalizeCbcModeBase(CryptoPP.CBC_ModeBase* self)
	{
		FinalizeBlockOrientedCipherMode((CryptoPP.BlockOrientedCipherModeBase*)self);
	}

	internal static unsafe void FinalizeRijndaelKeyed(CryptoPP.RijndaelKeyed* self)
	{
		FinalizeRijndaelBase((CryptoPP.Rijndael.Base*)self);
	}

	internal static unsafe void FinalizeCbcDecryptionBase(CryptoPP.CbcDecryptionBase* self)
	{
		// CBC decryption-base teardown forwards to the CBC_Decryption teardown rather than to the
		// block-oriented base used by FinalizeCbcModeBase.
		FinalizeCbcDecryption((CryptoPP.CBC_Decryption*)self);
	}

	internal static unsafe void FinalizeRijndaelVariant(CryptoPP.RijndaelVariant* self)
	{
		FinalizeRijndaelBase((CryptoPP.Rijndael.Base*)self);
	}

	internal static unsafe CryptoPP.BlockCipherMode* ReleaseBlockCipherMode(CryptoPP.BlockCipherMode* self)
	{
		// Runs the block-oriented base release, then returns the same pointer so the caller can
		// continue with it.
		ReleaseBlockOrientedCipherMode((CryptoPP.BlockOrientedCipherModeBase*)self);
		return self;
	}

	internal static unsafe void ReleaseCipherState(CryptoPP.CipherState* self)
	{
	}

	internal static unsafe void ReleaseAlgorithmParameters(CryptoPP.AlgorithmParamsHolder* self)
	{
		ReleaseAlgorithmParametersBase((CryptoPP.AlgorithmParametersBase*)self);
	}

	internal static unsafe void FinalizeSha1(CryptoPP.Sha1Hash* self)
	{
		FinalizeSha1Base((CryptoPP.Sha1Base*)self);
	}

	internal static unsafe void FinalizeFaHash(CryptoPP.FaHash* self)
	{
		FinalizeFaHashBase((CryptoPP.FaHashBase*)self);
	}

	internal static unsafe void FinalizeSha256(CryptoPP.Sha256Hash* self)
	{
		FinalizeSha256Base((CryptoPP.Sha256Base*)self);
	}

	internal static unsafe void FinalizeFeHash(CryptoPP.FeHash* self)
	{
		FinalizeFeHashBase((CryptoPP.FeHashBase*)self);
	}

	[SpecialName]
	internal static unsafe CryptoPP.BufferHolder* AssignBuffer(CryptoPP.BufferHolder* self, CryptoPP.BufferHolder* source)
	{
		byte* ptr;
		// The size is read from the source and stored into self first, so self's length field
		// always matches the block allocated below.
		uint size = ((uint)(*(int*)((int)source + 4)));
		*(int*)((int)self + 4) = ((int)size);
		// The size is validated before allocating, so an oversized request is stopped before it
		// reaches malloc.
		ValidateAllocationSize(size);
		// A zero-length source gives a null data pointer, and the copy below then moves zero
		// bytes.
		if (size == 0U)
		{
			ptr = null;
		}
		else
		{
			ptr = ((byte*)malloc(size));
			// Retry loop: each malloc failure calls the new-handler, which may free memory or
			// throw, and then allocation is tried again. The loop ends only with a non-null block
			// or an exception from the handler.
			while (ptr == null)
			{
				CallNewHandler();
				ptr = ((byte*)malloc(size));
			}
		}
		*(int*)((int)self + 8) = ((int)ptr);
		uint count = ((uint)(*(int*)((int)self + 4)));
		// Copies exactly size bytes from the source's data pointer into a block of that same size,
		// so the memcpy_s bounds always agree. For example, a 16-byte source gets a 16-byte block
		// filled with its 16 bytes.
		memcpy_s((void*)ptr, count, (void*)(*(int*)((int)source + 8)), count);
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool is_valid_base64_string(std.StdString* s, int* firstInvalidCharPos)
	{
		// Scans from the start and stops at the first rejected byte. An empty string has no bytes
		// and returns true.
		uint index = 0U;
		byte* data = (byte*)GetStringData(s);
		while (index < GetStringLength(s))
		{
			byte character = data[index];
			// The accepted set is letters, digits, '+', '/' and '='. The position of '=' and the
			// total length are not checked, so "a=b" passes. For "ab-c", the '-' at index 2 fails.
			if (isalnum(character) == 0 && character != '+' && character != '/' && character != '=')
			{
				*firstInvalidCharPos = (int)index;
				return false;
			}
			index = index + 1U;
		}
		return true;
	}

	internal static unsafe void DisposeCleanupThread(CleanPatientAccessThread* self)
	{
		// Cleanup-thread teardown is the base SimpleThread disposal applied to the same pointer.
		DisposeSimpleThread((SimpleThread*)self);
	}

	internal static unsafe void ShutdownCleanupThread()
	{
		// Does nothing when the cleanup thread was never created. Otherwise it passes true to the
		// thread control routine.
		if (cleanupThread != null)
		{
			ControlSimpleThread((SimpleThread*)cleanupThread, true);
		}
	}

	internal static void ClearPendingState()
	{
	}

	internal static unsafe CDatabase* OpenDatabaseHandle()
	{
		return OpenDatabase();
	}

	internal static unsafe void CloseDatabaseHandle(CDatabase* db)
	{
		CloseDatabase(db);
	}

	internal static unsafe void FreeSlotNode(std.SlotAllocator* self, std.SlotNode._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe std.StdString* GetJidUsername(gloox.JabberId* self)
	{
		// Returns a pointer into the JID 28 bytes in, not a copy, so it is valid only while the
		// JID lives.
		return (std.StdString*)((int)self + 28);
	}

	internal static unsafe void HandleRosterStanza(fentaTecRosterListener* self, std.RosterList* roster, gloox.Stanza* stanza)
	{
		// Only the stanza is forwarded. The listener and roster arguments are not used.
		ProcessStanza(stanza);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CanHandleMessage(fentaTecRosterListener* self, gloox.JabberId* jid, std.StdString* msg)
	{
		// Declines every message, whatever the sender or text; the error variant below does the
		// same.
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CanHandleMessageError(fentaTecRosterListener* self, gloox.JabberId* jid, std.StdString* msg)
	{
		return false;
	}

	/// <summary>
	/// Roster add, update and remove events, subscription events and stanza send/receive
	/// notifications are all ignored by this listener.
	/// </summary>
	internal static unsafe void OnRosterItemAdded(fentaTecRosterListener* self, gloox.JabberId* jid)
	{
	}

	internal static unsafe void OnRosterItemUpdated(fentaTecRosterListener* self, gloox.JabberId* jid)
	{
	}

	internal static unsafe void OnRosterItemRemoved(fentaTecRosterListener* self, gloox.JabberId* jid)
	{
	}

	internal static unsafe void OnSubscriptionRequested(fentaTecRosterListener* self, gloox.JabberId* jid)
	{
	}

	internal static unsafe void OnSubscriptionRevoked(fentaTecRosterListener* self, gloox.JabberId* jid)
	{
	}

	internal static unsafe void OnStanzaReceived(fentaTecRosterListener* self, gloox.Stanza* stanza)
	{
	}

	internal static unsafe void OnStanzaSent(fentaTecRosterListener* self, gloox.Stanza* stanza)
	{
	}

	internal static unsafe ATL.CTimeSpan* InitTimeSpan(ATL.CTimeSpan* self, int lDays, int nHours, int nMins, int nSecs)
	{
		*(long*)self = ((((long)lDays * 24L + (long)nHours) * 60L + (long)nMins) * 60L) + (long)nSecs;
		return self;
	}

	internal static unsafe ATL.CTime* InitCurrentTime(ATL.CTime* self)
	{
		*(long*)self = _time64(0);
		return self;
	}

	internal static unsafe std.StdString* GetJidResourceField(gloox.JabberId* self)
	{
		// Like GetJidUsername, this returns a pointer into the JID (140 bytes in), not a copy.
		return (std.StdString*)((int)self + 140);
	}

	/// <summary>
	/// Stores only the server pointer. Nothing is copied, and no previous pointer is released here.
	/// </summary>
	internal static unsafe void SetSocks5Server(gloox.SOCKS5BytestreamManager* self, gloox.SOCKS5BytestreamServer* server)
	{
		*(int*)((int)self + 36) = ((int)server);
	}

	internal static unsafe gloox.JabberId* GetClientJid(gloox.ClientBase* self)
	{
		gloox.JabberId* jid;
		// When the string at byte 240 is non-empty, the JID at byte 184 is returned; otherwise the
		// JID at byte 16 is returned. Either way the result is a pointer into the client object.
		if (!IsStringEmpty((std.StdString*)((int)self + 240)))
		{
			jid = (gloox.JabberId*)((int)self + 184);
		}
		else
		{
			jid = (gloox.JabberId*)((int)self + 16);
		}
		return jid;
	}

	/// <summary>
	/// Indexes in ints, not bytes: element 144 is byte 576 with 4-byte ints, unlike the byte
	/// offsets used by most neighbouring helpers.
	/// </summary>
	internal static unsafe void SetClientPort(gloox.ClientBase* self, int port)
	{
		*((int*)self + 144) = port;
	}

	internal static unsafe void SetXmlLang(gloox.ClientBase* self, std.StdString* xmllang)
	{
		// Writes through AssignString into the string held at byte 480 of the client.
		AssignString((std.StdString*)((int)self + 480), xmllang);
	}

	internal static unsafe void SetClientResource(gloox.Client* self, std.StdString* resource)
	{
		// Sets the resource on the JID at byte 16, which is the same JID that GetClientJid falls
		// back to.
		SetJidResource((gloox.JabberId*)((int)self + 16), resource);
	}

	internal static unsafe gloox.RosterManager* GetRosterManager(gloox.Client* self)
	{
		// Indexes in pointer-sized slots: slot 221 is byte 884 with 4-byte pointers.
		return *((gloox.RosterManager**)self + 221);
	}

	internal static unsafe fentaTecXMPPServer* GetXmppServerInstance()
	{
		// Returns whatever EnsureXmppServer stored, which is null until construction has
		// succeeded.
		return xmppServer;
	}

	internal static unsafe void EnsureXmppServer(bool* _stop)
	{
		// Lazy creation: only a call made while no server exists allocates one. Later calls keep
		// the existing instance and ignore _stop.
		if (xmppServer == null)
		{
			// Allocates 148 bytes of raw storage and then constructs the server in place.
			fentaTecXMPPServer* block = (fentaTecXMPPServer*)@new(148U);
			bool constructed = false;
			fentaTecXMPPServer* ptr;
			try
			{
				// If allocation returned null, the constructor is skipped and null is stored, so a
				// later call will try again.
				if (block != null)
				{
					ptr = ConstructXmppServer(block, _stop);
				}
				else
				{
					ptr = null;
				}
				// This flag is set only after the constructor returns. If the constructor throws,
				// the finally block frees the raw block and the exception propagates with
				// xmppServer unchanged.
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					delete((void*)block);
				}
			}
			xmppServer = ptr;
		}
	}

	internal static unsafe void SignalConnectThread(FileTransferConnectThread* self)
	{
		// The event handle is the int at index 18 (byte 72), and SetEvent releases whatever is
		// waiting on it.
		SetEvent(*((int*)self + 18));
	}

	internal static unsafe void RestartConnectThread()
	{
		// Each control call is preceded by setting the event, so a thread blocked on it is
		// released before the control call acts. The sequence is control with false, then control
		// with true.
		SignalConnectThread(connectThread);
		ControlSimpleThread((SimpleThread*)connectThread, false);
		SignalConnectThread(connectThread);
		ControlSimpleThread((SimpleThread*)connectThread, true);
	}

	internal static unsafe void DisposeKbBuffer(std.KbBuffer* self)
	{
		// Only the string at the start of the buffer is destroyed; the two Dispose helpers for
		// RequestException and the improperly-formatted variant below do the same.
		DestroyString((std.StdString*)self);
	}

	internal static unsafe void* DestroyFileTransferItem(FileTransferItem* self, uint flags)
	{
		// Runs the destructor first and frees the memory only when bit 0 of flags is set. Flags 1
		// destroys and frees, flags 0 only destroys. In the freeing case the returned pointer
		// refers to released memory.
		DestructFileTransferItem(self);
		if ((flags & 1U) != 0U)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	internal static unsafe void SetTransferSocks5Stream(FileTransferItem* self, gloox.SOCKS5Bytestream* s5b)
	{
		*(int*)((int)self + 104) = ((int)s5b);
	}

	internal static unsafe void MarkTransferCompleted(FileTransferItem* self)
	{
		*(sbyte*)((int)self + 49) = 1;
	}

	internal static unsafe void SignalTransferFinished(FileTransferItem* self)
	{
		// The stream is closed and the finished byte at offset 50 is set before the event at int
		// index 29 is signalled, so a thread woken by the event sees both changes.
		CloseTransferStream(self);
		*(sbyte*)((int)self + 50) = 1;
		SetEvent(*((int*)self + 29));
	}

	/// <summary>
	/// Allocates the head node into the word at byte 4 and zeroes the count at byte 8.
	/// ClearPairStorage later releases this through FreePairStorage.
	/// </summary>
	internal static unsafe std.PairStorage* InitPairStorage(std.PairStorage* self)
	{
		*(int*)((int)self + 4) = (int)AllocatePairHead(self);
		*(int*)((int)self + 8) = 0;
		return self;
	}

	internal static unsafe void ClearPairStorage(std.PairStorage* self)
	{
		FreePairStorage(self);
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreSequenceIteratorsDifferent(std.SequenceContainerBase.SequenceIterator* self, std.SequenceContainerBase.SequenceIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreListIteratorsDifferent(std.ListContainerBase.ListIterator* self, std.ListContainerBase.ListIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	internal static unsafe void FreeTreeMapNode(std.TreeMapStorage* self, std.TreeMapContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void FreeTreeSetNode(std.TreeSetStorage* self, std.TreeSetContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void FreeDequeNode(std.DequeStorage* self, std.DequeContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static XmppLogLevel GetXmppLogLevel()
	{
		return xmppLogLevel;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLogLevelEnabled(XmppLogLevel level)
	{
		// Trace is handled separately: when the configured level is Trace, only Trace messages
		// pass, not the levels ordered below it.
		if (xmppLogLevel == XmppLogLevel.Trace)
		{
			return level == XmppLogLevel.Trace;
		}
		// Otherwise a level is enabled when it is ordered at or below the configured level in the
		// enum.
		return level <= xmppLogLevel;
	}

	internal static unsafe void DisposeRequestException(RequestException* self)
	{
		DestroyString((std.StdString*)self);
	}

	[SpecialName]
	internal static unsafe RequestException* AssignRequestException(RequestException* self, RequestException* other)
	{
		// Copies the leading string of other into self and returns self so that assignments can be
		// chained.
		CopyString((std.StdString*)self, (std.StdString*)other);
		return self;
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreSetIteratorsDifferent(std.SetContainerBase.SetIterator* self, std.SetContainerBase.SetIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == (*(int*)((int)_Right + 4))) ? 1 : 0) == 0;
	}

	internal static unsafe void FreeVectorNode(std.VectorAllocator* self, std.VectorContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void CreateNamedPipeSendQueue()
	{
		// Has no existing-instance check: every call constructs a new 36-byte queue and stores it
		// in the static field, replacing any earlier pointer.
		NamedPipeSendQueue* block = (NamedPipeSendQueue*)@new(36U);
		bool constructed = false;
		NamedPipeSendQueue* ptr;
		try
		{
			if (block != null)
			{
				ptr = ConstructNamedPipeSendQueue(block);
			}
			else
			{
				ptr = null;
			}
			// As in EnsureXmppServer, a throwing constructor leaves this flag false, so the raw
			// block is freed and the static field is not written.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)block);
			}
		}
		namedPipeSendQueue = ptr;
	}

	internal static unsafe void* DestroyNamedPipeSendItem(NamedPipeSendItem* self, uint flags)
	{
		// Same deleting-destructor shape as DestroyFileTransferItem, but only the leading string
		// is destroyed before the optional free.
		DestroyString((std.StdString*)self);
		if ((flags & 1U) != 0U)
		{
			delete((void*)self);
		}
		return (void*)self;
	}

	internal static unsafe void ClearMapStorage(std.MapContainerBase* self)
	{
		ClearMapNodes(self);
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreMapIteratorsDifferent(std.MapContainerBase.MapIterator* self, std.MapContainerBase.MapIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	internal static unsafe void FreeHashNode(std.HashStorage* self, std.HashContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void DisposeImproperRequestException(ImproperlyFormattedRequestException* self)
	{
		DestroyString((std.StdString*)self);
	}

	internal static unsafe int GetRecordsetFieldCount(CRecordset* self)
	{
		// Reads int index 50, which is byte 200 with 4-byte ints.
		return *((int*)self + 50);
	}

	internal static unsafe void DisposeTrackedBuffer(std.TrackedBuffer* self)
	{
		DestroyString((std.StdString*)self);
	}

	internal static unsafe void ResetAssociativeContainer(std.StdIterator* self)
	{
		ResetIteratorContainer(self);
	}

	/// <summary>
	/// Builds an iterator whose container word is self and whose position is self's word at byte 4.
	/// </summary>
	internal static unsafe std.StdIterator.AssociativeIterator* InitAssociativeIterator(std.StdIterator* self, std.StdIterator.AssociativeIterator* result)
	{
		*(int*)((int)result + 4) = *(int*)((int)self + 4);
		*(int*)result = (int)self;
		return result;
	}

	internal static unsafe std.VectorBuffer* InitVectorStorage(std.VectorBuffer* self)
	{
		*(int*)((int)self + 4) = (int)AllocateVectorHead(self);
		*(int*)((int)self + 8) = 0;
		return self;
	}

	internal static unsafe void FreeVectorStorage(std.VectorBuffer* self)
	{
		// Elements are cleared while the head is still allocated. The head is then freed and its
		// word zeroed, so the object no longer refers to freed memory.
		ClearVectorElements(self);
		delete(*((void**)self + 1));
		*(int*)((int)self + 4) = 0;
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreQueueIteratorsDifferent(std.QueueContainerBase.QueueIterator* self, std.QueueContainerBase.QueueIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreDequeIteratorsDifferent(std.StdIterator.DequeIterator* self, std.StdIterator.DequeIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == (*(int*)((int)_Right + 4))) ? 1 : 0) == 0;
	}

	internal static unsafe void FreeStackNode(std.StackAllocator* self, std.StackContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	/// <summary>
	/// The position is the head pointer that InitVectorStorage placed at byte 4, and the container
	/// word is the buffer itself.
	/// </summary>
	internal static unsafe std.VectorBuffer.VectorIterator* InitVectorIterator(std.VectorBuffer* self, std.VectorBuffer.VectorIterator* result)
	{
		*(int*)((int)result + 4) = *(int*)((int)self + 4);
		*(int*)result = (int)self;
		return result;
	}

	internal static unsafe void DisposeVectorStorage(std.VectorBuffer* self)
	{
		// Same steps as FreeVectorStorage, in the same order.
		ClearVectorElements(self);
		delete(*((void**)self + 1));
		*(int*)((int)self + 4) = 0;
	}

	internal static unsafe void FreeQueueNode(std.QueueStorage* self, std.QueueContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void FreePriorityNode(std.PriorityStorage* self, std.PriorityContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void AssignPointerHolder(std.EmptyRangeOne* self, std.StdString* _Ptr, std.StdString* _Val)
	{
		// Copy-constructs _Val into the memory at _Ptr. A null _Ptr skips the copy and still
		// counts as success.
		void* place = (void*)_Ptr;
		bool constructed = false;
		try
		{
			if (_Ptr != null)
			{
				CopyString(_Ptr, _Val);
			}
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				// On a throwing copy the empty two-argument delete runs, so nothing is released
				// here and the memory stays with the caller.
				delete((void*)_Ptr, place);
			}
		}
	}

	internal static unsafe void InsertVectorRange(std.VectorBuffer* self, std.VectorBuffer.VectorIterator _Where, std.VectorBuffer.VectorConstIterator _First, std.VectorBuffer.VectorConstIterator _Last)
	{
		// The tag value carries no data; its type selects the forward-iterator insertion path.
		std.forward_iterator_tag _Iterator_category = default(std.forward_iterator_tag);
		InsertVectorRangeForward(self, _Where, _First, _Last, _Iterator_category);
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreVectorIteratorsDifferent(std.VectorBuffer.VectorConstIterator* self, std.VectorBuffer.VectorConstIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	internal static unsafe void ResetStringStore(CryptoPP.StringStore* self)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsEncodingMethodSupported(CryptoPP.PK_EncryptionMessageEncodingMethod* self, sbyte* name)
	{
		// Reports no support for any encoding method name.
		return false;
	}

	internal static unsafe void ReleaseInvertibleRsaFunction(CryptoPP.InvertibleRSAFunction* self)
	{
		DestroyInvertibleRsaFunction(self);
	}

	internal static unsafe void ReleasePkcs8PrivateKey(CryptoPP.PKCS8PrivateKey* self)
	{
		// Only the byte queue 12 bytes in is destroyed; DisposePkcs8PrivateKey below does exactly
		// the same.
		DestroyByteQueue((CryptoPP.ByteQueue*)((int)self + 12));
	}

	internal static unsafe void ReleaseRsaFunction(CryptoPP.RSAFunction* self)
	{
		DestroyRsaFunction(self);
	}

	internal static unsafe void DisposePkcs8PrivateKey(CryptoPP.PKCS8PrivateKey* self)
	{
		DestroyByteQueue((CryptoPP.ByteQueue*)((int)self + 12));
	}

	internal static unsafe void ReleaseX509PublicKey(CryptoPP.X509PublicKey* self)
	{
	}

	internal static unsafe void ReleaseRsaPublicEncryptor(CryptoPP.RsaPublicEncryptorWrapper* self)
	{
		// Each RSA wrapper keeps its function object 12 bytes in, and the wrapper teardowns here
		// destroy only that embedded object.
		DestroyRsaFunction((CryptoPP.RSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseRsaPublicSigner(CryptoPP.RsaPublicSignerWrapper* self)
	{
		DestroyRsaFunction((CryptoPP.RSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseRsaPublicFunction(CryptoPP.RsaPublicFunctionWrapper* self)
	{
		DestroyRsaFunction((CryptoPP.RSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseRsaPrivateDecryptor(CryptoPP.RsaPrivateDecryptorWrapper* self)
	{
		DestroyRsaFunction((CryptoPP.RSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseRsaPrivateSigner(CryptoPP.RsaPrivateSignerWrapper* self)
	{
		DestroyRsaFunction((CryptoPP.RSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseRsaPrivateFunction(CryptoPP.RsaPrivateFunctionWrapper* self)
	{
		DestroyRsaFunction((CryptoPP.RSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseInvertibleRsaEncryptor(CryptoPP.InvertibleRsaEncryptorWrapper* self)
	{
		// The invertible wrappers also keep their function 12 bytes in and destroy only the
		// embedded object.
		DestroyInvertibleRsaFunction((CryptoPP.InvertibleRSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseInvertibleRsaSigner(CryptoPP.InvertibleRsaSignerWrapper* self)
	{
		DestroyInvertibleRsaFunction((CryptoPP.InvertibleRSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseInvertibleRsaFunctionA(CryptoPP.InvertibleRsaFunctionWrapperA* self)
	{
		DestroyInvertibleRsaFunction((CryptoPP.InvertibleRSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseInvertibleRsaFunctionB(CryptoPP.InvertibleRsaFunctionWrapperB* self)
	{
		DestroyInvertibleRsaFunction((CryptoPP.InvertibleRSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseInvertibleRsaVerifier(CryptoPP.InvertibleRsaVerifierWrapper* self)
	{
		DestroyInvertibleRsaFunction((CryptoPP.InvertibleRSAFunction*)((int)self + 12));
	}

	internal static unsafe void ReleaseInvertibleRsaFunctionC(CryptoPP.InvertibleRsaFunctionWrapperC* self)
	{
		DestroyInvertibleRsaFunction((CryptoPP.InvertibleRSAFunction*)((int)self + 12));
	}

	internal static unsafe void DisposeMutexBuffer(std.MutexBuffer* self)
	{
		DestroyString((std.StdString*)self);
	}

	internal static unsafe RSAPublicKey* InitRsaPublicKeyEvent(RSAPublicKey* self, CryptoPP.RSAFunction* key)
	{
		*(int*)self = ((int)key);
		int initialState;
		// Chooses the event's initial state from the key: signalled when a key is given,
		// non-signalled for a null key.
		if ((nint)key == 0)
		{
			initialState = 0;
		}
		else
		{
			initialState = 1;
		}
		*(int*)((int)self + 4) = (int)CreateEventA(0, 1, initialState, 0);
		return self;
	}

	internal static unsafe CryptoPP.RSAFunction* GetRsaPublicFunction(CryptoPP.RsaPublicFunctionWrapper* self)
	{
		// Returns a pointer into the wrapper, not a copy; the const variant below returns the same
		// address.
		return (CryptoPP.RSAFunction*)((int)self + 12);
	}

	internal static unsafe CryptoPP.RSAFunction* GetRsaPublicFunctionConst(CryptoPP.RsaPublicFunctionWrapper* self)
	{
		return (CryptoPP.RSAFunction*)((int)self + 12);
	}

	internal static unsafe CryptoPP.InvertibleRSAFunction* GetInvertibleRsaFunction(CryptoPP.InvertibleRsaFunctionWrapperC* self)
	{
		return (CryptoPP.InvertibleRSAFunction*)((int)self + 12);
	}

	internal static unsafe CryptoPP.InvertibleRSAFunction* GetInvertibleRsaFunctionConst(CryptoPP.InvertibleRsaFunctionWrapperC* self)
	{
		return (CryptoPP.InvertibleRSAFunction*)((int)self + 12);
	}

	/// <summary>
	/// Same container check and result as AreTreeIteratorsDifferent: true when the positions differ.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreLinkedIteratorsDifferent(std.LinkedContainer.LinkedIterator* self, std.LinkedContainer.LinkedIterator* _Right)
	{
		uint container = ((uint)(*(int*)self));
		if (container == 0U || (int)container != *(int*)_Right)
		{
			_invalid_parameter_noinfo();
		}
		return ((*(int*)((int)self + 4) == *(int*)((int)_Right + 4)) ? 1 : 0) == 0;
	}

	internal static unsafe void FreeBitsetNode(std.BitsetStorage* self, std.BitsetContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void ResetEncryptionPaddingScheme(CryptoPP.PKCS_EncryptionPaddingScheme* self)
	{
	}

	internal static unsafe void ResetSignatureEncodingMethod(CryptoPP.PKCS1v15_SignatureMessageEncodingMethod* self)
	{
	}

	internal static unsafe void FreeMemory(void* p)
	{
		delete(p);
	}

	internal static unsafe uint ResumeWinThread(CWinThread* self)
	{
		// The thread handle is the int at index 11. ResumeThread returns the previous suspend
		// count, or 0xFFFFFFFF on failure.
		return ResumeThread(*((int*)self + 11));
	}

	internal static unsafe int SignalEvent(CEvent* self)
	{
		// The event handle is the int at index 1, and the result is nonzero on success.
		return SetEvent(*((int*)self + 1));
	}

	internal static unsafe void SetThreadState(SimpleThread* self, SimpleThread.ThreadState threadState)
	{
		// The critical section at byte 20 guards the state int at byte 16. The setter and both
		// tests enter it, so reads and writes through these helpers are serialized.
		SimpleThread* lpCriticalSection = (SimpleThread*)((int)self + 20);
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)lpCriticalSection);
		*(int*)((int)self + 16) = (int)threadState;
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)lpCriticalSection);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsThreadRunning(SimpleThread* self)
	{
		SimpleThread* lpCriticalSection = (SimpleThread*)((int)self + 20);
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)lpCriticalSection);
		// Running means exactly state value 1.
		bool running = *(int*)((int)self + 16) == 1;
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)lpCriticalSection);
		return running;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IsThreadStopped(SimpleThread* self)
	{
		SimpleThread* lpCriticalSection = (SimpleThread*)((int)self + 20);
		EnterCriticalSection((_RTL_CRITICAL_SECTION*)lpCriticalSection);
		// Stopped means exactly state value 3. Any other value counts as neither running nor
		// stopped.
		bool stopped = *(int*)((int)self + 16) == 3;
		LeaveCriticalSection((_RTL_CRITICAL_SECTION*)lpCriticalSection);
		return stopped;
	}

	/// <summary>
	/// Points the words at bytes 0, 4 and 8 at the same tag and clears the byte at 12, which
	/// HasTagContent reads.
	/// </summary>
	internal static unsafe TagBuilder* InitTagBuilder(TagBuilder* self, gloox.Tag* tag)
	{
		*(int*)((int)self + 8) = ((int)tag);
		*(int*)self = ((int)tag);
		*(int*)((int)self + 4) = ((int)tag);
		*(sbyte*)((int)self + 12) = 0;
		return self;
	}

	internal static unsafe void ResetTagBuilder(TagBuilder* self)
	{
	}

	internal static unsafe void AddAttributeDouble(TagBuilder* self, std.StdString* name, double value)
	{
		// The value is narrowed to float, so precision beyond about seven significant digits is
		// lost; for example, 0.1 is stored as the nearest float.
		AddAttributeFloat(self, name, (float)value);
	}

	internal static unsafe void AddAttribute(TagBuilder* self, std.StdString* name)
	{
		// After AddTag, the word at byte 8 is copied into byte 4. Both words start as the root tag
		// in InitTagBuilder.
		AddTag(self, name);
		*(int*)((int)self + 4) = *(int*)((int)self + 8);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool HasTagContent(TagBuilder* self)
	{
		return *(sbyte*)((int)self + 12) != 0;
	}

	internal static unsafe void CloseRegistryKey(ATL.CRegKey* self)
	{
		// A zero handle means no key is open. Closing and then zeroing makes a second call do
		// nothing, and the RegCloseKey result is not examined.
		uint hKey = (uint)(*(int*)self);
		if (hKey != 0U)
		{
			RegCloseKey(hKey);
			*(int*)self = 0;
		}
	}

	internal static unsafe uint GetVectorCapacity(std.VectorBuffer* self)
	{
		// Reads int index 2, which is byte 8 and the same word that InitVectorStorage zeroes.
		return (uint)(*((int*)self + 2));
	}

	internal static unsafe void ReleaseNiContainer(std.NiContainer* self)
	{
		ClearNiContainer(self);
	}

	internal static unsafe void ResetNkContainer(std.NkContainer* self)
	{
		ClearNkContainer(self);
	}

	internal static unsafe std.NkContainer.NkIterator* InitNkIterator(std.NkContainer* self, std.NkContainer.NkIterator* result)
	{
		*(int*)((int)result + 4) = *(int*)((int)self + 4);
		*(int*)result = ((int)self);
		return result;
	}

	internal static unsafe void FreeSlistNode(std.SlistStorage* self, std.SlistContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static unsafe void FreeRingNode(std.RingStorage* self, std.RingContainer._Node* _Ptr, uint count)
	{
		delete((void*)_Ptr);
	}

	internal static double RaiseToPower(double _X, int _Y)
	{
		return ComputePower(_X, _Y);
	}

	internal static float SquareRoot(float _X)
	{
		// Computed in double and narrowed back to float. A negative input gives NaN.
		return (float)Math.Sqrt((double)_X);
	}

	internal static unsafe void ComputeWindowRange(CAutoWL* self)
	{
		// The pixel count is the product of the ints at bytes 32 and 28 and is stored at byte 56;
		// for example, 512 by 512 gives 262144.
		int count = *(int*)((int)self + 32) * (*(int*)((int)self + 28));
		*(int*)((int)self + 56) = count;
		// An int of 8 or less at byte 52 selects one-byte samples, and anything larger selects
		// two-byte samples. The int at byte 48 then picks signed or unsigned reading.
		if (*(int*)((int)self + 52) <= 8)
		{
			if ((*(int*)((int)self + 48)) == 0)
			{
				// Unsigned-byte path: the maximum starts below any byte and the minimum, kept
				// directly at byte 64, starts above any byte. Samples 3, 10 and 7 give a minimum
				// of 3 at byte 64 and a range of 10-3 = 7 at byte 60.
				short maxValue = -32768;
				*(int*)((int)self + 64) = 32767;
				byte* pixels = *(byte**)((int)self + 20);
				// Walks from the last sample to the first. With zero pixels the loop is skipped
				// and byte 64 keeps its starting 32767.
				while (count != 0)
				{
					count = count - 1;
					byte value = pixels[count];
					if (value > maxValue)
					{
						maxValue = value;
					}
					if (value < *(int*)((int)self + 64))
					{
						*(int*)((int)self + 64) = value;
					}
				}
				*(int*)((int)self + 60) = maxValue - (short)(*(int*)((int)self + 64));
			}
			else
			{
				// In the one-byte path any nonzero value at byte 48 reads samples as signed bytes;
				// samples -5 and 20 give a minimum of -5 and a range of 25.
				sbyte maxValue = -128;
				*(int*)((int)self + 64) = 127;
				sbyte* pixels = *(sbyte**)((int)self + 20);
				while (count != 0)
				{
					count = count - 1;
					sbyte value = pixels[count];
					if (value > maxValue)
					{
						maxValue = value;
					}
					if (value < *(int*)((int)self + 64))
					{
						*(int*)((int)self + 64) = value;
					}
				}
				*(int*)((int)self + 60) = maxValue - (short)(*(int*)((int)self + 64));
			}
		}
		else
		{
			// In the two-byte path only the value 1 at byte 48 means signed, and any other value
			// reads samples unsigned.
			if ((*(int*)((int)self + 48)) == 1)
			{
				// Signed 16-bit samples: -100 and 300 give a minimum of -100 and a range of 400.
				// The range is stored as an int, so spans wider than a short still fit.
				short maxValue = -32768;
				short minValue = 32767;
				short* pixels = *(short**)((int)self + 20);
				while (count != 0)
				{
					count = count - 1;
					short value = pixels[count];
					if (value > maxValue)
					{
						maxValue = value;
					}
					if (value < minValue)
					{
						minValue = value;
					}
				}
				int minimum = minValue;
				*(int*)((int)self + 64) = minimum;
				*(int*)((int)self + 60) = maxValue - minimum;
			}
			else
			{
				// Unsigned 16-bit samples: 0 and 65535 give a range of 65535. The minimum and
				// maximum stay in locals and are written once after the loop.
				ushort maxValue = 0;
				ushort minValue = 65535;
				ushort* pixels = *(ushort**)((int)self + 20);
				while (count != 0)
				{
					count = count - 1;
					ushort value = pixels[count];
					if (value > maxValue)
					{
						maxValue = value;
					}
					if (value < minValue)
					{
						minValue = value;
					}
				}
				*(int*)((int)self + 64) = minValue;
				*(int*)((int)self + 60) = maxValue - minValue;
			}
		}
	}

	internal static unsafe void GetWindowLevel(CAutoWL* self, float* fWindow, float* fLevel, int nAlgorithm)
	{
		// Algorithm code 16 takes the alternate computation. Any other code fills the minimum and
		// range fields first and then calls ComputeWindowLevelFromRange. Both paths end by reading
		// the ints at bytes 16 and 12, converted to float, as window and level.
		if (nAlgorithm == 16)
		{
			ComputeAlternateWindowLevel(self);
		}
		else
		{
			ComputeWindowRange(self);
			ComputeWindowLevelFromRange(self);
		}
		*fWindow = *(int*)((int)self + 16);
		*fLevel = *(int*)((int)self + 12);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreStringsEqual(ATL.CStringHandle* str1, sbyte* psz2)
	{
		// CompareCString returns 0 for a match, which becomes true here.
		return (CompareCString(str1, psz2) == 0 ? 1 : 0) != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool AreStringsDifferent(ATL.CStringHandle* str1, sbyte* psz2)
	{
		int different;
		// The same test inverted: any nonzero comparison result means the strings differ.
		if (CompareCString(str1, psz2) == 0)
		{
			different = 0;
		}
		else
		{
			different = 1;
		}
		return ((byte)different) != 0;
	}
}
