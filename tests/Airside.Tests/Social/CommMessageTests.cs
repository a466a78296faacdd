/*
 * Round-trips every registered message type through Serialize and CommUtil.DeserializeMessage,
 * building and comparing the values by reflection. Filled builds an instance whose members all
 * differ from one another, recursing through arrays, dictionaries, lists, public fields and
 * settable properties. AssertSame walks the sent and received values in the same shape and names
 * the failing member by a path such as Key.Field[0]. Each message is also read back as the
 * previous entry's type, which must give null, and FriendStatus and OnlineStatus are checked the
 * same way through DeserializedStatus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Social
{
    /// <summary>Every typed network message and status (the vehicles' state messages too) survives the trip through CommUtil.</summary>
    public class CommMessageTests
    {
        [Fact]
        public void EveryMessageTypeRoundTripsThroughCommUtil()
        {
            // DeserializeMessage is generic, so it is fetched by reflection and closed over each
            // entry's type with MakeGenericMethod.
            MethodInfo deserialize = typeof(CommUtil).GetMethod("DeserializeMessage");
            // Two fillings: each bool is true in one of them, and beside a false one in both.
            foreach (int seed in new[] { 1, 2 })
            {
                // For the first entry, the "other type" is ResetLandingFlowMessage. So the
                // dictionary's first entry must be a different type, or the null check below
                // fails.
                Type previous = typeof(ResetLandingFlowMessage);
                foreach (KeyValuePair<CommUtil.CommMessageType, Type> entry in CommUtil.MessageEnumToTypeDictionary)
                {
                    CommMessageBase sent = (CommMessageBase)Filled(entry.Value, seed);
                    byte[] bytes = sent.Serialize();

                    // The method is static, so Invoke is given a null target.
                    object received = deserialize.MakeGenericMethod(entry.Value).Invoke(null, new object[] { bytes });
                    Assert.True(received != null, entry.Key + " did not come back as itself");
                    Assert.Equal(entry.Key, ((CommMessageBase)received).Type);
                    AssertSame(sent, received, entry.Key.ToString());
                    // Read as another message type it is not that message.
                    Assert.Null(deserialize.MakeGenericMethod(previous).Invoke(null, new object[] { bytes }));
                    // previous trails one entry behind, so each message is also read as the type
                    // of the entry before it.
                    previous = entry.Value;
                }

                FriendStatus friend = (FriendStatus)Filled(typeof(FriendStatus), seed);
                AssertSame(friend, CommUtil.DeserializedStatus<FriendStatus>(friend.Serialize()), "FriendStatus");
                // The bytes of one status type must not read back as another status type.
                Assert.Null(CommUtil.DeserializedStatus<OnlineStatus>(friend.Serialize()));
            }
            OnlineStatus online = new OnlineStatus { PingReply = true };
            // OnlineStatus is also checked outside the loop, with PingReply set to true by hand.
            Assert.True(CommUtil.DeserializedStatus<OnlineStatus>(online.Serialize()).PingReply);
        }

        // ---------------------------------------------------------------- helpers
        // A value of the type with every public member set to a value of its own (bools alternate), so
        // that two members read in each other's place would show.
        private static object Filled(Type type, int seed)
        {
            // With seed 1 the leaves are "text1", 2, 1.5f, false, byte 8 and 1000000007L. No two
            // member types share a value, and a bool flips with the seed's parity.
            if (type == typeof(string)) return "text" + seed;
            if (type == typeof(int)) return seed + 1;
            if (type == typeof(float)) return seed + 0.5f;
            if (type == typeof(bool)) return seed % 2 == 0;
            if (type == typeof(byte)) return (byte)(seed + 7);
            if (type == typeof(long)) return (long)seed * 1000000007L;
            // The day of the month is 4 plus seed % 20, so it stays between 4 and 23 and is always
            // valid.
            if (type == typeof(DateTime)) return new DateTime(2016, 5, 4 + seed % 20, 3, 2, 1);
            if (type == typeof(Vector3)) return new Vector3(seed, seed + 1.5f, -seed);
            // Vehicles turn about the vertical only, and the messages carry that angle.
            if (type == typeof(Quaternion)) return Quaternion.Euler(0f, 10f * seed, 0f);
            if (type.IsEnum)
            {
                Array values = Enum.GetValues(type);
                // Enum values are counted from the end. For a three-value enum, seed 1 gives index
                // 1, seed 2 gives index 0 and seed 3 gives index 2.
                return values.GetValue(values.Length - 1 - seed % values.Length);
            }
            if (type.IsArray)
            {
                // Arrays get two elements, filled from consecutive seeds so that they differ.
                Array array = Array.CreateInstance(type.GetElementType(), 2);
                for (int i = 0; i < 2; i++) array.SetValue(Filled(type.GetElementType(), seed + i), i);
                return array;
            }
            // Activator.CreateInstance needs a parameterless constructor. Dictionaries and lists
            // are recognised after creation through their non-generic interfaces.
            object value = Activator.CreateInstance(type);
            if (value is IDictionary dictionary)
            {
                Type[] kv = type.GetGenericArguments();
                // A dictionary gets a single entry.
                dictionary.Add(Filled(kv[0], seed), Filled(kv[1], seed));
                return value;
            }
            if (value is IList list)
            {
                for (int i = 0; i < 2; i++) list.Add(Filled(type.GetGenericArguments()[0], seed + i));
                return value;
            }
            // n counts up across the fields and then the properties, so each member gets its own
            // seed. With seed 1 the first field gets 2 and the next gets 3, which also alternates
            // neighbouring bools.
            int n = seed;
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                field.SetValue(value, Filled(field.FieldType, ++n));
            }
            foreach (PropertyInfo property in Settable(type))
            {
                property.SetValue(value, Filled(property.PropertyType, ++n));
            }
            return value;
        }

        private static IEnumerable<PropertyInfo> Settable(Type type)
        {
            // Only properties with a public setter and no index parameters are filled and
            // compared, so read-only and indexed properties are skipped.
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.SetMethod != null && p.SetMethod.IsPublic && p.GetIndexParameters().Length == 0);
        }

        private static void AssertSame(object sent, object received, string path)
        {
            // Rotations are compared by the angle between them, under 0.01 degrees, because the
            // same rotation can come back with different components, for example as its negation.
            if (sent is Quaternion)
            {
                Assert.True(Quaternion.Angle((Quaternion)sent, (Quaternion)received) < 0.01f, string.Format("{0}: sent {1}, received {2}", path, sent, received));
                return;
            }
            // Leaves are compared with object.Equals, which is exact for floats and Vector3, and a
            // null sent value matches only a null received one.
            if (sent == null || sent is string || sent.GetType().IsPrimitive || sent.GetType().IsEnum || sent is DateTime || sent is Vector3)
            {
                Assert.True(Equals(sent, received), string.Format("{0}: sent {1}, received {2}", path, sent, received));
                return;
            }
            if (sent is IDictionary sentDictionary)
            {
                // Values are looked up by the sent keys, so the received dictionary must hold each
                // of those keys.
                IDictionary receivedDictionary = (IDictionary)received;
                Assert.Equal(sentDictionary.Count, receivedDictionary.Count);
                foreach (object key in sentDictionary.Keys) AssertSame(sentDictionary[key], receivedDictionary[key], path + "[" + key + "]");
                return;
            }
            if (sent is IList sentList)
            {
                IList receivedList = (IList)received;
                Assert.True(sentList.Count == receivedList.Count, path + ": count");
                for (int i = 0; i < sentList.Count; i++) AssertSame(sentList[i], receivedList[i], path + "[" + i + "]");
                return;
            }
            // Any other value is compared member by member, fields first and then settable
            // properties, adding each member's name to the path.
            foreach (FieldInfo field in sent.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                AssertSame(field.GetValue(sent), field.GetValue(received), path + "." + field.Name);
            }
            foreach (PropertyInfo property in Settable(sent.GetType()))
            {
                AssertSame(property.GetValue(sent), property.GetValue(received), path + "." + property.Name);
            }
        }
    }
}
