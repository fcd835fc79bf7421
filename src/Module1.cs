global using NativeAnsiString = ATL.NativeHandle;

using System;
using System.Runtime.InteropServices;
using std;
using ATL;

/// <summary>
/// The native half of the assembly. CSWFlashLib reaches its block through (int)pointer + offset and
/// keeps string addresses in 4-byte slots, so every block comes from mmap below 2 GiB.
/// </summary>
internal static unsafe class Module1
{
	private const int PROT_READ_WRITE = 3;
	private const int MAP_PRIVATE_ANONYMOUS_FIXED_NOREPLACE = 0x02 | 0x20 | 0x100000;
	private const ulong LowestAddress = 0x10000;
	private const ulong AddressLimit = 0x80000000;
	private static ulong s_nextAddress = LowestAddress;

	[DllImport("libc", EntryPoint = "mmap")]
	private static extern void * mmap(void * addr, System.UIntPtr length, int prot, int flags, int fd, System.IntPtr offset);

	[DllImport("libc", EntryPoint = "munmap")]
	private static extern int munmap(void * addr, System.UIntPtr length);

	/// <summary>
	/// The mapped length stands in the 8 bytes just ahead of the block.
	/// </summary>
	public static void * @new(uint size)
	{
		ulong page = (ulong)Environment.SystemPageSize;
		ulong length = (size + 8UL + page - 1) / page * page;
		ulong hint = s_nextAddress;
		for (ulong tried = 0; tried < AddressLimit; tried = tried + page)
		{
			if (hint + length > AddressLimit)
			{
				hint = LowestAddress;
			}
			byte * mapped = (byte *) mmap((void *) hint, (System.UIntPtr) length, PROT_READ_WRITE, MAP_PRIVATE_ANONYMOUS_FIXED_NOREPLACE, -1, System.IntPtr.Zero);
			if (mapped != (byte *) -1 && (ulong)mapped + length <= AddressLimit)
			{
				s_nextAddress = (ulong)mapped + length;
				*(ulong *) mapped = length;
				return mapped + 8;
			}
			if (mapped != (byte *) -1)
			{
				munmap(mapped, (System.UIntPtr) length);
			}
			hint = hint + page;
		}
		return null;
	}

	public static void FreeNative(void * p)
	{
		if (p != null)
		{
			byte * mapped = (byte *) p - 8;
			munmap(mapped, (System.UIntPtr) (*(ulong *) mapped));
		}
	}

	/// <summary>
	/// Empty string slots and zero numbers, with the eight modem records counted at offset 0.
	/// </summary>
	public static CFlashCommonData * ConstructFlashCommonData(CFlashCommonData * data)
	{
		new Span<byte>(data, sizeof(CFlashCommonData)).Clear();
		*(int *) data = 8;
		return data;
	}

	/// <summary>
	/// The buffer whose address the slot holds, or null for an empty slot.
	/// </summary>
	public static sbyte * GetAnsiChars(NativeAnsiString * s)
	{
		return (sbyte *) *(int *) s;
	}

	/// <summary>
	/// Stores a copy of chars, up to and with its terminating zero, and frees the copy the slot held
	/// before. Null chars leave the slot empty.
	/// </summary>
	public static void AssignAnsiString(NativeHandle * s, sbyte * chars)
	{
		sbyte * previous = GetAnsiChars(s);
		sbyte * copy = null;
		if (chars != null)
		{
			uint length = 0;
			while (chars[length] != 0)
			{
				length = length + 1;
			}
			copy = (sbyte *) @new(length + 1);
			if (copy != null)
			{
				Buffer.MemoryCopy(chars, copy, length + 1, length + 1);
			}
		}
		*(int *) s = (int)copy;
		FreeNative(previous);
	}

	public static void CopyNativeBuffer(NativeBuffer * target, NativeBuffer * source)
	{
		*target = *source;
	}

	public static void DestroyNativeBuffer(NativeBuffer * target)
	{
		*target = default(NativeBuffer);
	}

	/// <summary>
	/// The target gets its own copy of the source's text.
	/// </summary>
	public static void CopyNativeHandle(NativeHandle * target, NativeHandle * source)
	{
		*(int *) target = 0;
		AssignAnsiString(target, GetAnsiChars(source));
	}

	public static void DestroyNativeHandle(NativeHandle * target)
	{
		AssignAnsiString(target, null);
	}

	public static void CopyNativeCell(NativeCell * target, NativeCell * source)
	{
		*target = *source;
	}

	public static void CopyNativeValue(NativeValue * target, NativeValue * source)
	{
		*target = *source;
	}

	public static void CopyIniKey(CIniFile.IniKey * target, CIniFile.IniKey * source)
	{
		*target = *source;
	}

	public static void DestroyIniKey(CIniFile.IniKey * target)
	{
		*target = default(CIniFile.IniKey);
	}

	public static void CopyNativeNode(NativeNode * target, NativeNode * source)
	{
		*target = *source;
	}

	public static void CopyNativeItem(NativeItem * target, NativeItem * source)
	{
		*target = *source;
	}
}
