/*
 * Finds a usable EEG channel in a DTChannelList when the requested channel type is missing, empty
 * or scores too low, and sorts EEG channel types into left, right and centre. GetEEGSimilarChannel
 * first checks the requested type. For requests in seven fixed groups, it then walks a hard-coded
 * preference list. Each candidate is fetched with GetChannelByChannelType and kept only if it
 * passes the optional IsEmpty and CheckEEGChannelsQuality tests over the same range. IsEEGLeft and
 * IsEEGRight match a normalised type against their own lists and then defer to IsEEGCenter, whose
 * answer overrides both. The four methods read and write no fields of the class, so the order in
 * which they are called does not matter.
 */
using GALRALIX.DT.Lib1.DO;
using GALRALIX.DT.Lib1.DO.Neuro;
using GALRALIX.DT.Lib1.DO.Signal;
using GALRALIX.DT.Lib1.DO.Element;

using GALRALIX.DT.Lib2.Base;
using GALRALIX.DT.Lib2.MathUtils;

using GALRALIX.Lib.Log;
using GALRALIX.Lib.Utils;
using GALRALIX.DT.Lib2.Possible;
using GALRALIX.Lib.Debug;

namespace GALRALIX.DT.Proc.Neuro
{
    public static partial class DTnDefinitions
    {
        #region EEG

        /// <summary>
        /// Returns the first channel, in a fixed per-request order, that exists and passes the
        /// enabled tests. With the default arguments only presence is checked, so an empty or poor
        /// channel can still be returned. Because range goes to both IsEmpty and
        /// CheckEEGChannelsQuality, the two tests always judge the same span. Example: a request of
        /// 1216 with check_is_empty true, where 1216 is present but empty and 1217 holds data,
        /// clears 1216 at the top, rejects it again in its group, and returns the 1217 channel.
        /// </summary>
        public static DTChannel GetEEGSimilarChannel(this DTChannelList channel_list, int channel_type, bool check_is_empty = false, DSRange range = null, int quality_check = 0)
        {
            // A null list yields null instead of an exception, before any lookup or quality test
            // runs.
            if (channel_list == null)
            {
                // C# allows an extension method to be called on a null receiver, so this early
                // return is what keeps the lookup below from running on a null list.
                return null;
            }

            // The requested type is looked up first in every group, with the same emptiness and
            // quality tests as each fallback step. When the requested channel passes both, it is
            // returned at once and all the fallback steps below are skipped.
            var ch = channel_list.GetChannelByChannelType(channel_type);
            // With check_is_empty false, a present but empty channel of the requested type is
            // returned even when a fallback holds data, because ch stays non-null and every group
            // step is skipped.
            if (check_is_empty && ch != null && ch.IsEmpty(range))
            {
                ch = null;
            }
            // Example: quality_check 3 and a requested 1208 channel that scores 2. Here ch becomes
            // null, and the 1193/1208/1201 group below starts its search with 1201.
            if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
            {
                ch = null;
            }

            // 1212, 1197 and 1222 share one fallback list with side-specific parts. A request of
            // 1212 that finds nothing usable tries 1222, 1212, 1197, 1217, 1239, 1243, 1461, 1235
            // and 1464 in that order. A request of 1197 tries 1231, 1227 and 1462 in place of the
            // three 1212-only types. A request of 1222 skips both side-specific sets and goes from
            // 1217 straight to 1235 and 1464.
            if (channel_type == 1212
                || channel_type == 1197
                || channel_type == 1222
            )
            {
                // Every step in a group starts with ch == null, so the first candidate that
                // survives both tests wins and every later step is skipped. Moving a step changes
                // which channel is returned when several of them are present. Each group begins
                // with its own preferred member. Here that is 1222, even when 1212 or 1197 was
                // asked for. A requested type was already rejected above, so its own step further
                // down repeats that lookup for the same range.
                if (ch == null)
                {
                    // A 1222 channel is returned for a request of 1212 or 1197 only when the
                    // requested channel was missing or rejected at the top. A passing requested
                    // channel has already made ch non-null by then.
                    ch = channel_list.GetChannelByChannelType(1222);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    // A rejected candidate is set back to null, and that is what lets the next
                    // step run. The emptiness test comes first and the quality test also requires
                    // ch != null, so quality is only measured on candidates that passed the
                    // emptiness test. A quality_check of zero or less turns the quality test off.
                    // A score equal to quality_check is accepted, because only a strictly lower
                    // score rejects.
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Second step for all three requests. A usable 1212 found here wins over every
                // later type. So a 1197 request that lost its own channel gets 1212 before its own
                // step, further down, repeats the lookup.
                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1212);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Third step. For a 1222 request, 1197 is tried here, right after 1212 and before
                // 1217. For a 1197 request it repeats the lookup that was rejected at the top.
                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1197);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Last step shared by all three requests before the request-specific runs. 1217 is
                // also a member of the 1216/1217 group, where it is tried second.
                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1217);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Steps guarded by a channel_type test extend the shared order for that one
                // request only. They sit before the shared 1235 and 1464 steps, so for 1197 and
                // 1212 those two shared types are the last resort.
                if (ch == null && channel_type == 1197)
                {
                    // Reached only for a 1197 request, after 1222, 1212, 1197 and 1217 have all
                    // failed. The next two steps carry the same guard, so together they form a
                    // three-step run. A 1212 or 1222 request passes over it without any lookup,
                    // because the && stops at the type test.
                    ch = channel_list.GetChannelByChannelType(1231);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Second 1197-only step. It runs only when 1231 was missing or rejected.
                if (ch == null && channel_type == 1197)
                {
                    ch = channel_list.GetChannelByChannelType(1227);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Third and last 1197-only step before the shared tail. 1462 is one of the values
                // IsEEGCenter accepts.
                if (ch == null && channel_type == 1197)
                {
                    ch = channel_list.GetChannelByChannelType(1462);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // First of three steps reached only by a 1212 request. Such a request goes from
                // the 1217 step straight here, because the guards skip the 1197-only steps.
                if (ch == null && channel_type == 1212)
                {
                    ch = channel_list.GetChannelByChannelType(1239);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Second 1212-only step, tried only after 1239 failed.
                if (ch == null && channel_type == 1212)
                {
                    ch = channel_list.GetChannelByChannelType(1243);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // IsEEGLeft lists 1461 by value, while the other two 1212-only types, 1239 and
                // 1243, sit in IsEEGRight's 1236–1243 range. This order never calls those methods,
                // so their side classification does not affect which candidate is chosen.
                if (ch == null && channel_type == 1212)
                {
                    ch = channel_list.GetChannelByChannelType(1461);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Shared step again, for every request in the group. Example with check_is_empty
                // true and only 1235 and 1464 present with data: a request of 1222 finds nothing
                // at the 1222, 1212, 1197 and 1217 steps, skips both guarded runs, and returns
                // 1235 here.
                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1235);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Last step in the group. A 1217 request in the 1216/1217 group also ends with
                // 1235 and then 1464, so both groups finish on the same two types.
                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1464);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Reached only after every applicable step; null here means no candidate in the
                // group was present and passed both tests.
                return ch;
            }
            else if (channel_type == 1193
                || channel_type == 1208
                || channel_type == 1201
            )
            {
                // Group of 1193, 1208 and 1201, with 1201 always tried first. A request of 1193
                // tries 1201, 1208, 1193, 1228, 1224, 1444 and then 1232. A request of 1208 tries
                // 1201, 1208, 1193, 1236, 1240, 1445 and then 1232. A request of 1201 tries 1201,
                // 1208, 1193, 1232 and only then 1233, so for 1201 the shared 1232 step is
                // preferred over its own extra type.
                if (ch == null)
                {
                    // First step for all three requests. 1201 is picked here for a 1193 or 1208
                    // request only when that requested channel was missing or rejected at the top.
                    ch = channel_list.GetChannelByChannelType(1201);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Second shared step. A 1193 request whose own channel failed gets a usable
                    // 1208 here, ahead of the repeat of its own lookup in the next step.
                    ch = channel_list.GetChannelByChannelType(1208);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Last step shared by all three requests. Example: a request of 1201 with
                    // check_is_empty true, where 1201 is missing, 1208 is empty and 1193 holds
                    // data, rejects the first two and returns the 1193 channel here.
                    ch = channel_list.GetChannelByChannelType(1193);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // First of three steps reached only by a 1193 request. A 1208 or 1201 request
                // skips all three without looking anything up.
                if (ch == null && channel_type == 1193)
                {
                    ch = channel_list.GetChannelByChannelType(1228);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Second 1193-only step, tried only after 1228 failed.
                if (ch == null && channel_type == 1193)
                {
                    ch = channel_list.GetChannelByChannelType(1224);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Third 1193-only step. 1444 is one of the values IsEEGRight lists directly.
                if (ch == null && channel_type == 1193)
                {
                    ch = channel_list.GetChannelByChannelType(1444);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // First of three steps reached only by a 1208 request, after the shared 1201, 1208
                // and 1193 steps have failed.
                if (ch == null && channel_type == 1208)
                {
                    ch = channel_list.GetChannelByChannelType(1236);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Second 1208-only step, tried only after 1236 failed.
                if (ch == null && channel_type == 1208)
                {
                    ch = channel_list.GetChannelByChannelType(1240);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Third 1208-only step. 1445 is one of the values IsEEGCenter accepts.
                if (ch == null && channel_type == 1208)
                {
                    ch = channel_list.GetChannelByChannelType(1445);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Reached by all three requests after their own runs. A 1201 request has no run of
                // its own before this point, so for it this is the fourth step.
                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1232);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Runs only for a 1201 request, and only after 1232 failed, so it is that
                // request's last resort. 1233 is also the last type tried for a 1216 request in
                // the next group.
                if (ch == null && channel_type == 1201)
                {
                    ch = channel_list.GetChannelByChannelType(1233);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // For a 1193 or 1208 request, null here comes only after eight lookups: the one at
                // the top plus the seven group steps.
                return ch;
            }
            else if (channel_type == 1216
               || channel_type == 1217
           )
            {
                // Group of 1216 and 1217. Both share the eight steps from 1216 through 1459. After
                // that, 1216 adds 1233, while 1217 adds 1235 and then 1464. 1217, 1235 and 1464
                // are also candidates in the 1212/1197/1222 group, so a change to their handling
                // affects both groups.
                if (ch == null)
                {
                    // First step for both requests. For a 1216 request it repeats the lookup
                    // rejected at the top. For a 1217 request it can return 1216 before 1217 is
                    // looked at again.
                    ch = channel_list.GetChannelByChannelType(1216);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Second shared step. For a 1216 request, 1217 is the first new type tried.
                    ch = channel_list.GetChannelByChannelType(1217);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Third shared step. 1201 is also the first type tried by the 1193/1208/1201
                    // group.
                    ch = channel_list.GetChannelByChannelType(1201);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Fourth shared step. 1234, like 1216, 1217 and 1201 before it, is one of the
                    // values IsEEGCenter accepts.
                    ch = channel_list.GetChannelByChannelType(1234);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Fifth shared step. 1453 is listed directly by IsEEGRight, as is 1458 in the
                    // next step.
                    ch = channel_list.GetChannelByChannelType(1453);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Sixth shared step. It runs only when every earlier step left ch null.
                    ch = channel_list.GetChannelByChannelType(1458);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Seventh shared step. This 1454 and the 1459 below are listed by IsEEGLeft,
                    // while 1453 and 1458 above are listed by IsEEGRight.
                    ch = channel_list.GetChannelByChannelType(1454);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Eighth and last shared step. Example: a 1217 request with quality_check 2,
                    // where 1216 through 1454 are all missing and 1459 scores 2, returns 1459
                    // here, because only a score below 2 rejects.
                    ch = channel_list.GetChannelByChannelType(1459);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Runs only for a 1216 request, after all eight shared steps failed. It is that
                // request's last resort.
                if (ch == null && channel_type == 1216)
                {
                    ch = channel_list.GetChannelByChannelType(1233);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // First of two 1217-only steps. A 1216 request skips both without any lookup.
                if (ch == null && channel_type == 1217)
                {
                    ch = channel_list.GetChannelByChannelType(1235);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Final 1217-only step, reached only after 1235 failed.
                if (ch == null && channel_type == 1217)
                {
                    ch = channel_list.GetChannelByChannelType(1464);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // A 1216 request gets null here only after ten lookups, and a 1217 request only
                // after eleven, counting the one at the top.
                return ch;
            }
            else if (channel_type == 1198
                || channel_type == 1194)
            {
                // 1198 and 1194 share a single order with no request-specific steps: 1198, 1194,
                // 1193, 1225, 1229, 1447, 1449. Whichever of the two is asked for, the other is
                // tried next if it comes later in this list.
                if (ch == null)
                {
                    // First step for both requests. For a 1198 request it repeats the lookup
                    // rejected at the top. For a 1194 request it returns a usable 1198 before 1194
                    // is looked at again.
                    ch = channel_list.GetChannelByChannelType(1198);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Second step. For a 1198 request, 1194 is the first new type tried.
                    ch = channel_list.GetChannelByChannelType(1194);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1193 is also a requested type of the 1193/1208/1201 group, but a 1198 or
                    // 1194 request never walks that group's list.
                    ch = channel_list.GetChannelByChannelType(1193);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1225 and 1229 appear here fourth and fifth. The 1199 group tries them in the
                    // same relative order, but later, as its seventh and eighth steps.
                    ch = channel_list.GetChannelByChannelType(1225);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Fifth step, tried only after 1225 failed.
                    ch = channel_list.GetChannelByChannelType(1229);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1447 is one of the values IsEEGRight lists, while 1449 in the next step is
                    // listed by IsEEGLeft. The order here does not depend on side.
                    ch = channel_list.GetChannelByChannelType(1447);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Last resort for both requests. After this step the method returns, with null
                    // if this one fails too.
                    ch = channel_list.GetChannelByChannelType(1449);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // At most eight lookups have run by this point: the one at the top plus seven
                // steps, and the first two steps include a repeat of the requested type.
                return ch;
            }
            else if (channel_type == 1213
               || channel_type == 1209)
            {
                // 1213 and 1209 share a single order with no request-specific steps: 1213, 1209,
                // 1208, 1241, 1237, 1450, 1448. 1241 and 1237 are also tried by the 1214 group, in
                // the same relative order.
                if (ch == null)
                {
                    // First step for both requests. A 1209 request gets a usable 1213 here, before
                    // its own type is looked at again.
                    ch = channel_list.GetChannelByChannelType(1213);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Second step. For a 1213 request this is the first new type tried.
                    ch = channel_list.GetChannelByChannelType(1209);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1208 is also a requested type of the 1193/1208/1201 group, but that group's
                    // list is not used for a 1213 or 1209 request.
                    ch = channel_list.GetChannelByChannelType(1208);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1241 comes before 1237 both here and in the 1214 group. The two lists are
                    // separate code, so changing the order in one group does not change it in the
                    // other.
                    ch = channel_list.GetChannelByChannelType(1241);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Fifth step, tried only after 1241 failed.
                    ch = channel_list.GetChannelByChannelType(1237);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1450 is listed by IsEEGLeft, and 1448 in the next step by IsEEGRight.
                    ch = channel_list.GetChannelByChannelType(1450);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Last resort for both requests.
                    ch = channel_list.GetChannelByChannelType(1448);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                return ch;
            }
            else if (channel_type == 1199
                || channel_type == 1200
                || channel_type == 1195
                || channel_type == 1196
            )
            {
                // Four requested types share one order of eleven steps: 1199, 1200, 1195, 1196,
                // 1226, 1230, 1225, 1229, 1452, 1457, 1451. The 1225 and 1229 steps are also used
                // by the 1198/1194 group, in the same relative order.
                if (ch == null)
                {
                    // First step for all four requests. A request of 1200, 1195 or 1196 whose own
                    // channel was rejected at the top gets a usable 1199 here. So the earlier a
                    // type sits in this list, the more requests it can serve.
                    ch = channel_list.GetChannelByChannelType(1199);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Second step. A 1199 request reaches it only after the repeat of its own
                    // lookup above has failed.
                    ch = channel_list.GetChannelByChannelType(1200);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Example: a request of 1196 with 1199 and 1200 missing and 1195 present, with
                    // both tests off, returns 1195 here without looking at 1196 again.
                    ch = channel_list.GetChannelByChannelType(1195);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Fourth step. For a 1196 request it repeats the lookup already rejected at
                    // the top, and with it all four requested types have been tried.
                    ch = channel_list.GetChannelByChannelType(1196);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // First type outside the four requested ones. 1226 and the following 1230 are
                    // tried by no other group.
                    ch = channel_list.GetChannelByChannelType(1226);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1230);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Here 1225 and 1229 come after 1226 and 1230, whereas the 1198/1194 group
                    // tries them right after 1193.
                    ch = channel_list.GetChannelByChannelType(1225);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1229);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // IsEEGRight lists 1452, 1457 and 1451 by value. This order does not consult
                    // that method.
                    ch = channel_list.GetChannelByChannelType(1452);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1457);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Last resort for all four requests.
                    ch = channel_list.GetChannelByChannelType(1451);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Up to twelve lookups run before a null is returned: the one at the top and
                // eleven steps.
                return ch;
            }
            else if (channel_type == 1214
                || channel_type == 1215
                || channel_type == 1210
                || channel_type == 1211
            )
            {
                // Four requested types share one order of eleven steps: 1214, 1215, 1210, 1211,
                // 1242, 1238, 1241, 1237, 1455, 1460, 1456. This mirrors the 1199 group step for
                // step, with its own set of types.
                if (ch == null)
                {
                    // First step for all four requests. Like 1199 in the mirrored group, 1214 is
                    // tried first whichever of the four was asked for.
                    ch = channel_list.GetChannelByChannelType(1214);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1215);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Example: a 1211 request where 1214 and 1215 are missing, 1210 is missing and
                    // 1211 fails the quality test at every lookup moves on to 1242 after the next
                    // step.
                    ch = channel_list.GetChannelByChannelType(1210);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Fourth step. For a 1211 request it repeats the lookup rejected at the top.
                    ch = channel_list.GetChannelByChannelType(1211);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // 1242 and the following 1238 are tried by no other group.
                    ch = channel_list.GetChannelByChannelType(1242);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1238);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // The same 1241-then-1237 order is used by the 1213/1209 group.
                    ch = channel_list.GetChannelByChannelType(1241);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1237);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // IsEEGLeft lists 1455, 1460 and 1456 by value. This order does not consult
                    // that method.
                    ch = channel_list.GetChannelByChannelType(1455);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    ch = channel_list.GetChannelByChannelType(1460);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                if (ch == null)
                {
                    // Last resort for all four requests.
                    ch = channel_list.GetChannelByChannelType(1456);
                    if (check_is_empty && ch != null && ch.IsEmpty(range))
                    {
                        ch = null;
                    }
                    if (quality_check > 0 && ch != null && DTnChsConfigUtils.CheckEEGChannelsQuality(ch, range: range) < quality_check)
                    {
                        ch = null;
                    }
                }

                // Null here comes only after the lookup at the top and all eleven steps have
                // failed.
                return ch;
            }
            // Types outside every group get no fallback. The result is the requested channel as
            // found above, or null when it is missing or was rejected as empty or of low quality.
            return ch;
        }
        #endregion

        /// <summary>
        /// True when the type falls in one of the left-side ranges or values below and is not a
        /// centre type. A type found in none of the three methods' lists gives false from
        /// IsEEGLeft, IsEEGRight and IsEEGCenter alike, so callers cannot assume that exactly one
        /// of them is true.
        /// </summary>
        public static bool IsEEGLeft(int ch_type1)
        {
            // Every test below uses the value returned by CheckChType1 for the EEG category, not
            // the value the caller passed in.
            ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);
            // A single match anywhere in these lists is enough, so the blank line between the
            // smaller type numbers and the 1193–1461 block has no effect. 1461 is also a fallback
            // that GetEEGSimilarChannel tries for a 1212 request, though neither part of the file
            // calls the other.
            if ((ch_type1 >= 12 && ch_type1 <= 26)
                || (ch_type1 >= 203 && ch_type1 <= 211)
                || (ch_type1 >= 81 && ch_type1 <= 97)
                || ch_type1 == 214
                || ch_type1 == 10
                || ch_type1 == 63
                || ch_type1 == 68

                || (ch_type1 >= 1193 && ch_type1 <= 1207)
                || (ch_type1 >= 1224 && ch_type1 <= 1232)
                || (ch_type1 >= 1401 && ch_type1 <= 1417)

                || ch_type1 == 1235
                || ch_type1 == 1132
                || ch_type1 == 1256
                || ch_type1 == 68
                || ch_type1 == 219
                || ch_type1 == 228
                || ch_type1 == 229
                || ch_type1 == 233
                || ch_type1 == 234
                || ch_type1 == 235
                || ch_type1 == 238
                || ch_type1 == 239
                || ch_type1 == 242
                || ch_type1 == 1449
                || ch_type1 == 1450
                || ch_type1 == 1454
                || ch_type1 == 1455
                || ch_type1 == 1456
                || ch_type1 == 1459
                || ch_type1 == 1460
                || ch_type1 == 1461
            )
            {
                // Centre membership overrides every list above. For example, 20, 21 and 25 lie in
                // 12–26, and 1201, 1202 and 1206 lie in 1193–1207, yet all of them give false here
                // because IsEEGCenter accepts them. A type is left only if it is also absent from
                // IsEEGCenter; listing a centre type above has no effect.
                if (IsEEGCenter(ch_type1))
                {
                    // The value passed to IsEEGCenter is already normalised, and IsEEGCenter runs
                    // CheckChType1 on it once more. Example: a normalised 214, listed here by
                    // value, or 211 in 203–211, reaches this line and returns false when
                    // IsEEGCenter accepts it.
                    return false;
                }
                // Reached only for a listed value that IsEEGCenter rejects, such as a normalised
                // 12 or 1193.
                return true;
            }
            // Values in none of these lists end here. That includes values such as 65 or 1222,
            // which only IsEEGCenter lists.
            return false;
        }

        /// <summary>
        /// True when the type falls in one of the right-side ranges or values below and is not a
        /// centre type. This is built the same way as IsEEGLeft and shares the centre test, so both
        /// give false for any type IsEEGCenter accepts.
        /// </summary>
        public static bool IsEEGRight(int ch_type1)
        {
            // As in IsEEGLeft, the ranges and values below are matched against the value returned
            // by CheckChType1, not the caller's value.
            ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);
            // Several fallback types of GetEEGSimilarChannel fall in these lists, such as 1239 and
            // 1243 in 1236–1243 and 1444 by value. The two parts of the file still work
            // independently.
            if ((ch_type1 >= 27 && ch_type1 <= 42)
                || (ch_type1 >= 215 && ch_type1 <= 222)
                || (ch_type1 >= 101 && ch_type1 <= 117)
                || ch_type1 == 243
                || ch_type1 == 11
                || ch_type1 == 64
                || ch_type1 == 69

                || (ch_type1 >= 1208 && ch_type1 <= 1221)
                || (ch_type1 >= 1236 && ch_type1 <= 1243)
                || (ch_type1 >= 1421 && ch_type1 <= 1437)

                || ch_type1 == 1464
                || ch_type1 == 1133
                || ch_type1 == 1257
                || ch_type1 == 1265
                || ch_type1 == 223
                || ch_type1 == 226
                || ch_type1 == 227
                || ch_type1 == 230
                || ch_type1 == 231
                || ch_type1 == 232
                || ch_type1 == 236
                || ch_type1 == 237
                || ch_type1 == 1444
                || ch_type1 == 1447
                || ch_type1 == 1448
                || ch_type1 == 1451
                || ch_type1 == 1452
                || ch_type1 == 1453
                || ch_type1 == 1457
                || ch_type1 == 1458
            )
            {
                // Same override as in IsEEGLeft. 35, 36, 37 and 41 inside 27–42, and 1216, 1217
                // and 1218 inside 1208–1221, give false here because they are centre types. A type
                // is right only if it is also absent from IsEEGCenter.
                if (IsEEGCenter(ch_type1))
                {
                    // As in IsEEGLeft, IsEEGCenter normalises the already normalised value again.
                    // Example: 243 and 1464 are listed here by value but are centre types, so they
                    // return false, while 222 in 215–222 is not and returns true.
                    return false;
                }
                // Reached only for a listed value that IsEEGCenter rejects, such as a normalised
                // 27 or 1208.
                return true;
            }

            // Values in none of these lists end here, including 1222 and 65, which only
            // IsEEGCenter lists.
            return false;
        }

        /// <summary>
        /// True only for the fixed set of values in this switch, compared after CheckChType1; any
        /// other value gives false. IsEEGLeft and IsEEGRight both consult this method after their
        /// own lists match. Adding a type here removes it from whichever side lists it, and
        /// removing one here can make it count as left or right.
        /// </summary>
        public static bool IsEEGCenter(int ch_type1)
        {
            // This normalisation also runs when IsEEGLeft or IsEEGRight call this method, so for
            // those callers CheckChType1 is applied twice to the caller's value.
            ch_type1 = DTDefinitions.CheckChType1(DTChCatType.EEG, ch_type1);
            // Every case label falls through to the single return true, so the order of the labels
            // has no effect.
            switch (ch_type1)
            {
                // 65, 66, 67, 212 and 213 appear in no side list, so here the switch only adds
                // centre status. The others in this block are also matched by IsEEGLeft (20, 21,
                // 25, 211, 214) or IsEEGRight (35, 36, 37, 41, 243), and this switch makes those
                // methods return false for them.
                case 35:
                case 25:
                case 41:
                case 36:
                case 20:
                case 21:
                case 37:
                case 211:
                case 212:
                case 213:
                case 214:
                case 243:
                case 65:
                case 66:
                case 67:

                // 1216, 1206, 1217, 1201, 1202, 1218, 1232, 1235 and 1464 are also matched by a
                // side list and made false there by this switch. 1222, 72, 71, 1233, 1234, 1258,
                // 1259, 1263, 224, 241, 1445 and 1462 appear in no side list.
                case 1216:
                case 1206:
                case 1222:
                case 1217:
                case 1201:
                case 1202:
                case 1218:
                case 72:
                case 71:
                case 1232:
                case 1233:
                case 1234:
                case 1235:
                case 1464:
                case 1258:
                case 1259:
                case 1263:
                case 224:
                case 241:
                case 1445:
                case 1462:
                    // A value counts as centre only when CheckChType1 maps it onto one of the
                    // labels above.
                    return true;
            }
            // Every other value ends here, including every type that only IsEEGLeft or IsEEGRight
            // lists.
            return false;
        }
    }

}
