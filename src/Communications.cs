/*
 * Drives a serial exchange one character per call, keeping all of its state in fields of the
 * OBD1Monitor form reached through MyProject.Forms. Each call either sends the next byte of a
 * pending outgoing command or, when none is waiting, advances SerialIndex through a fixed cycle of
 * single-character requests. The multiple_bytes counter is shared by both paths: the command path
 * and steps 38 and 41 use it to count bytes, and every single-character step zeroes it. Steps 38
 * and 41 hold their place by decrementing SerialIndex, so their extra bytes go out on later calls.
 * Any exception is absorbed, so a failed write only ends the current call.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using OBD1Monitor.My;
using System;
using System.Runtime.CompilerServices;

namespace OBD1Monitor
{
    /// <summary>
    /// A standard module, so CommTick can be called from the rest of the project without naming the
    /// class; the module itself holds no fields, and every counter it touches lives on the form.
    /// </summary>
    [StandardModule]
    internal sealed class Communications
    {
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        public static void CommTick()
        {
            // Clears any error left from an earlier call, so the error state seen after this call
            // reflects only this call.
            ProjectData.ClearProjectError();
            try
            {
                // CommCount rises by one on every call, whichever branch runs; this method never
                // lowers it and never clears ClosePort, so once the count passes 200 the flag
                // stays raised for as long as the count is not reset.
                MyProject.Forms.OBD1Monitor.CommCount++;
                if (MyProject.Forms.OBD1Monitor.CommCount > 200L)
                {
                    MyProject.Forms.OBD1Monitor.ClosePort = true;
                }
                // A waiting outgoing command takes priority over the request cycle: while the flag
                // is 1, no cycle step is sent and SerialIndex does not move forward.
                if (MyProject.Forms.OBD1Monitor.outgoing_command_waiting == 1)
                {
                    // multiple_bytes numbers the bytes of the command: 1 is the type byte, and 2
                    // through 11 map to outgoing_command_bytes[1] through [10], so element 0 of
                    // that array is never sent.
                    MyProject.Forms.OBD1Monitor.multiple_bytes++;
                    // The command is kept open while multiple_bytes - 1 does not exceed
                    // outgoing_command_num_bytes. For example, with 2 data bytes, calls 1 to 3
                    // send the type, bytes[1] and bytes[2], each also stepping SerialIndex back by
                    // one. Call 4 fails the test and closes the command.
                    if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes >= MyProject.Forms.OBD1Monitor.multiple_bytes - 1)
                    {
                        MyProject.Forms.OBD1Monitor.SerialIndex--;
                    }
                    else
                    {
                        // Closing the command leaves multiple_bytes at 0, so the switch below
                        // falls to its default case and this closing call writes nothing.
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                        MyProject.Forms.OBD1Monitor.outgoing_command_waiting = 0;
                    }
                    // Each case writes exactly one character, so a command of n data bytes takes n
                    // + 1 calls to send plus one more call to close.
                    switch (MyProject.Forms.OBD1Monitor.multiple_bytes)
                    {
                        case 1:
                            MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_type)));
                            return;
                        // Given the test above, whenever this case is reached
                        // outgoing_command_num_bytes is already at least 1. The same reasoning
                        // applies to each later guard, so a byte is written for every count the
                        // command stays open.
                        case 2:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 0)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[1])));
                                return;
                            }
                            return;
                        case 3:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 1)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[2])));
                                return;
                            }
                            return;
                        case 4:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 2)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[3])));
                                return;
                            }
                            return;
                        case 5:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 3)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[4])));
                                return;
                            }
                            return;
                        case 6:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 4)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[5])));
                                return;
                            }
                            return;
                        case 7:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 5)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[6])));
                                return;
                            }
                            return;
                        case 8:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 6)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[7])));
                                return;
                            }
                            return;
                        case 9:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 7)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[8])));
                                return;
                            }
                            return;
                        case 10:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 8)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[9])));
                                return;
                            }
                            return;
                        // The switch covers at most ten data bytes. If outgoing_command_num_bytes
                        // is larger, counts 12 and above reach the default case: nothing is
                        // written, but the command stays open and SerialIndex keeps stepping back
                        // until the count passes outgoing_command_num_bytes + 1.
                        case 11:
                            if (MyProject.Forms.OBD1Monitor.outgoing_command_num_bytes > 9)
                            {
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.outgoing_command_bytes[10])));
                            }
                            break;
                        default:
                            return;
                    }
                    return;
                }
                else
                {
                    // Advances the cycle before any step is tested. If the command path left
                    // SerialIndex at zero or below, no step matches and the index climbs back by
                    // one per call without writing anything.
                    MyProject.Forms.OBD1Monitor.SerialIndex++;
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 1L)
                    {
                        // Step 1 sends one of two characters, chosen by whether VersionChecked is
                        // exactly 1; any other value selects the Chr(175) form.
                        if (MyProject.Forms.OBD1Monitor.VersionChecked == 1)
                        {
                            MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0001");
                        }
                        else
                        {
                            MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(175)));
                        }
                        // Each single-character step zeroes multiple_bytes, so a later multi-byte
                        // step or command always starts counting from 1.
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 2L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0002");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 3L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0003");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 4L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0004");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 5L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0005");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 6L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0006");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 7L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\a");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 8L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0014");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 9L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0015");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 10L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0016");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 11L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u0017");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 12L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("\u001b");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    // When Lambda_3_decimal_places is non-zero, step 13 sends nothing and moves
                    // straight to 14. Because the step checks are separate if statements in rising
                    // order, the step-14 character is written in this same call instead.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 13L)
                    {
                        if (MyProject.Forms.OBD1Monitor.Lambda_3_decimal_places == 0)
                        {
                            MyProject.Forms.OBD1Monitor.SerialPort1.Write("!");
                            MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                        }
                        else
                        {
                            MyProject.Forms.OBD1Monitor.SerialIndex++;
                        }
                    }
                    // Reached either as the next call after step 13 or in the same call when step
                    // 13 was skipped; either way only one character is written.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 14L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("%");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 15L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("&");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 16L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("'");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 17L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("(");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 18L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("*");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 19L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("+");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 20L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("/");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 21L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("0");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 22L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("1");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 23L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("2");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 24L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("3");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 25L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write("9");
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 26L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(165)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 27L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(169)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 28L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(172)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 29L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(182)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 30L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(183)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 31L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(187)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 32L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(188)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 33L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(189)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 34L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(190)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 35L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(191)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 36L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(224)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    // Step 37 ends the regular cycle. Setting SerialIndex to 0 means no later
                    // check matches in this call, and the next call starts again at step 1, so the
                    // automatic cycle runs 1 to 37 and repeats.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 37L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(225)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                        MyProject.Forms.OBD1Monitor.SerialIndex = 0L;
                    }
                    // The regular cycle never leaves SerialIndex above 37 on its own, so this step
                    // runs only when a call begins with SerialIndex at 37. It sends records as
                    // pairs of characters: "N", then a record number.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 38L)
                    {
                        MyProject.Forms.OBD1Monitor.multiple_bytes++;
                        switch (MyProject.Forms.OBD1Monitor.multiple_bytes)
                        {
                            // The first byte of a pair steps SerialIndex back to 37, so the next
                            // call's increment returns to step 38 and sends the second byte.
                            case 1:
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write("N");
                                MyProject.Forms.OBD1Monitor.SerialIndex--;
                                break;
                            case 2:
                                // The record number is EmissionsRecordsCount - recordCntr, and
                                // recordCntr then drops by one. For example, with both at 3, the
                                // pairs carry 0, 1 and 2, and recordCntr ends at 0.
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.EmissionsRecordsCount - MyProject.Forms.OBD1Monitor.recordCntr)));
                                MyProject.Forms.OBD1Monitor.recordCntr--;
                                MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                                // While records remain, SerialIndex goes back to 37 so the next
                                // call starts a new "N" pair. When recordCntr reaches 0 or below,
                                // the index returns to 0 and the regular cycle restarts at step 1.
                                if (MyProject.Forms.OBD1Monitor.recordCntr > 0)
                                {
                                    MyProject.Forms.OBD1Monitor.SerialIndex--;
                                }
                                else
                                {
                                    MyProject.Forms.OBD1Monitor.SerialIndex = 0L;
                                }
                                break;
                        }
                    }
                    // Step 40 sends one character and leaves SerialIndex at 40. It does not reset
                    // the index, so the next call moves straight into step 41. multiple_bytes is
                    // zeroed so that step 41 counts from 1.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 40L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(180)));
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                    // Step 41 stays in place by decrementing SerialIndex on every call, with
                    // multiple_bytes counting the calls. Call 1 writes "M" and call 2 writes
                    // Chr(2), taken from the counter's own value at that point. Later calls write
                    // nothing.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex == 41L)
                    {
                        MyProject.Forms.OBD1Monitor.multiple_bytes++;
                        switch (MyProject.Forms.OBD1Monitor.multiple_bytes)
                        {
                            case 1:
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write("M");
                                MyProject.Forms.OBD1Monitor.SerialIndex--;
                                break;
                            case 2:
                                MyProject.Forms.OBD1Monitor.SerialPort1.Write(Conversions.ToString(Strings.Chr(MyProject.Forms.OBD1Monitor.multiple_bytes)));
                                MyProject.Forms.OBD1Monitor.SerialIndex--;
                                break;
                            // From the third call on, the counter is always above 2 here. It goes
                            // on climbing, one per call, until it equals NumberConfigParameters *
                            // 3.
                            default:
                                if (MyProject.Forms.OBD1Monitor.multiple_bytes > 2)
                                {
                                    // For example, with NumberConfigParameters at 4, calls 3 to 11
                                    // only step back, and call 12 completes the save. If
                                    // NumberConfigParameters * 3 is 2 or less, the counter, which
                                    // is at least 3 here, never equals it, and the step repeats on
                                    // every call.
                                    if (MyProject.Forms.OBD1Monitor.multiple_bytes != MyProject.Forms.OBD1Monitor.NumberConfigParameters * 3)
                                    {
                                        MyProject.Forms.OBD1Monitor.SerialIndex--;
                                    }
                                    else
                                    {
                                        // Completion returns both counters to 0, so the next call
                                        // begins the regular cycle at step 1. It then closes file
                                        // number 2 and shows a blocking "Save Complete" message.
                                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                                        MyProject.Forms.OBD1Monitor.SerialIndex = 0L;
                                        FileSystem.FileClose(new int[] { 2 });
                                        Interaction.MsgBox("Save Complete", MsgBoxStyle.OkOnly, null);
                                    }
                                }
                                break;
                        }
                    }
                    // Any index above 41 resets both counters, so the next call starts the cycle
                    // again at step 1. An index of 39 matches no step, writes nothing, and simply
                    // moves on to 40 at the next call.
                    if (MyProject.Forms.OBD1Monitor.SerialIndex > 41L)
                    {
                        MyProject.Forms.OBD1Monitor.SerialIndex = 0L;
                        MyProject.Forms.OBD1Monitor.multiple_bytes = 0;
                    }
                }
            }
            catch (Exception exception1)
            {
                // Any exception, such as one from a port write, is recorded and then cleared
                // immediately, so CommTick never throws. Changes made before the throw stay in
                // place, such as SerialIndex already advanced, and the rest of that call is
                // skipped.
                ProjectData.SetProjectError(exception1);
                ProjectData.ClearProjectError();
            }
        }
    }
}
