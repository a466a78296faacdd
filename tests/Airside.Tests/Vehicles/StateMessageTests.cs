using System;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Airside.Tests.Vehicles
{
    /// <summary>Job 19's wire messages: every field a vehicle sends comes back as it was sent, and no message reads as another.</summary>
    [Collection("Engine")]
    public class StateMessageTests
    {
        public StateMessageTests()
        {
            World.Reset();
        }

        // Every public field gets a value of its own (numbers by position, alternating bools), so two fields read
        // in each other's place would show.
        static T Filled<T>() where T : CommMessageBase, new()
        {
            T message = new T();
            int position = 0;
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                position++;
                Type type = field.FieldType;
                object value =
                    type == typeof(float) ? position + 0.25f :
                    type == typeof(int) ? position :
                    type == typeof(bool) ? position % 2 == 0 :
                    type == typeof(string) ? "State" + position :
                    type == typeof(Vector3) ? new Vector3(position, -position, position * 2f) :
                    type == typeof(Quaternion) ? Quaternion.AngleAxis(position * 10f, Vector3.up) :
                    type.IsEnum ? Enum.ToObject(type, position) : null;
                field.SetValue(message, value);
            }
            return message;
        }

        static void RoundTrip<T>() where T : CommMessageBase, new()
        {
            T sent = Filled<T>();
            byte[] bytes = sent.Serialize();
            T received = CommUtil.DeserializeMessage<T>(bytes);
            Assert.NotNull(received);
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object expected = field.GetValue(sent);
                object actual = field.GetValue(received);
                if (expected is Quaternion)
                {
                    // Only the yaw travels.
                    Assert.Equal(((Quaternion)expected).eulerAngles.y, ((Quaternion)actual).eulerAngles.y, 3);
                }
                else
                {
                    Assert.True(expected.Equals(actual), typeof(T).Name + "." + field.Name + ": sent " + expected + ", read " + actual);
                }
            }

            // The same bytes are no other message.
            Assert.Null(CommUtil.DeserializeMessage<MetaInteractionMessage>(typeof(T) == typeof(MetaInteractionMessage) ? new RequestDecisionMessage().Serialize() : bytes));
        }

        [Fact]
        public void VehicleMessagesComeBackAsSent()
        {
            RoundTrip<GallonStateMessage>();
            RoundTrip<FrankStateMessage>();
            RoundTrip<StellaStateMessage>();
            RoundTrip<HerculesStateMessage>();
            RoundTrip<LssStateMessage>();
            RoundTrip<MetaInteractionMessage>();
            RoundTrip<NPCInteractionMessage>();
            RoundTrip<MultiClickInteractionPercentageMessage>();
            RoundTrip<RequestDecisionMessage>();
            RoundTrip<RequestBoolDecisionReply>();
        }
    }
}
