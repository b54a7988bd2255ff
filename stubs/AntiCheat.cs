// Stand-in for the Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes): values are kept as they are.
using System;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	[Serializable]
	public struct ObscuredInt : IEquatable<ObscuredInt>
	{
		/// <summary>
		/// The int is stored and serialized as is, with no crypto key; the toolkit keeps it
		/// encrypted under a key and, while its cheating detector runs, checks it on each read.
		/// </summary>
		[SerializeField] int hiddenValue;

		ObscuredInt(int value) { hiddenValue = value; }

		public static implicit operator ObscuredInt(int value) { return new ObscuredInt(value); }
		public static implicit operator int(ObscuredInt value) { return value.hiddenValue; }
		public static bool operator ==(ObscuredInt a, ObscuredInt b) { return a.hiddenValue == b.hiddenValue; }
		public static bool operator !=(ObscuredInt a, ObscuredInt b) { return a.hiddenValue != b.hiddenValue; }

		public bool Equals(ObscuredInt other) { return hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return (obj is ObscuredInt o && Equals(o)) || (obj is int i && i == hiddenValue); }
		public override int GetHashCode() { return hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue.ToString(); }
	}

	[Serializable]
	public sealed class ObscuredString : IEquatable<ObscuredString>
	{
		[SerializeField] string hiddenValue;

		ObscuredString(string value) { hiddenValue = value; }

		public static implicit operator ObscuredString(string value) { return value == null ? null : new ObscuredString(value); }
		public static implicit operator string(ObscuredString value) { return ReferenceEquals(value, null) ? null : value.hiddenValue; }
		public static bool operator ==(ObscuredString a, ObscuredString b) { return (string)a == (string)b; }
		public static bool operator !=(ObscuredString a, ObscuredString b) { return (string)a != (string)b; }

		public bool Equals(ObscuredString other) { return !ReferenceEquals(other, null) && hiddenValue == other.hiddenValue; }
		public override bool Equals(object obj) { return obj is ObscuredString o ? Equals(o) : obj is string s && s == hiddenValue; }
		public override int GetHashCode() { return hiddenValue == null ? 0 : hiddenValue.GetHashCode(); }
		public override string ToString() { return hiddenValue; }
	}
}
