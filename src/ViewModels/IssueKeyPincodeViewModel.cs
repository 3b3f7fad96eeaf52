/*
 * Backs a screen that issues a door PIN code for a guest's room, creating a booking first when
 * none exists, and later sends that code to the guest's phone. UpdateData builds three PinCodeInfo
 * windows (day, hour and ten-minute) from the booking times and the lock's settings. The IsCheck
 * flags choose which window becomes CurrentPinCodeInfo, unless the lock's version forces a V3 or
 * push window. PinCodeInfo's setters clamp times and keep calendar blackouts in step with the
 * check-in. Issuing stores PinCodeModel and sending reads it, so UpdateData must run before either
 * command, and issuing must come before sending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;

using GalaSoft.MvvmLight.Command;

using SydeLix.MultiFamily.Commons;
using static Enums;
using SydeLix.MultiFamily.Models;
using SydeLix.MultiFamily.Properties;
using SydeLix.MultiFamily.Service;

namespace SydeLix.MultiFamily.ViewModels
{
	/// <summary>
	/// Error flags, IsBusy, CurrentBooking, the booking dates, name, phone and common doors are
	/// inherited from IssueKeyBaseViewModel and are set and read here as the commands run.
	/// </summary>
	public class IssueKeyPincodeViewModel : IssueKeyBaseViewModel
	{
		/// <summary>
		/// The three V2 values match the day, hour and minute flags. PIN_CODE_V3 and PUSH_PIN_CODE
		/// are never picked by a flag and only arise in PinCodeInfo's constructor from the version
		/// string.
		/// </summary>
		public enum PincodeType
		{
			V2_DAY = 0,
			V2_HOUR,
			V2_MINUTE,
			PIN_CODE_V3,
			PUSH_PIN_CODE
		}

		private bool _IsCheckDay;
		/// <summary>
		/// Setting true, even when it is already true, runs ChangeIssueType, which clears the other
		/// two flags and swaps CurrentPinCodeInfo. Setting false only stores the value, so the
		/// three flags act as a radio group without recursing.
		/// </summary>
		public bool IsCheckDay
		{
			get => this._IsCheckDay;
			set
			{
				this.Set(ref this._IsCheckDay, value);
				if (true == value)
				{
					this.ChangeIssueType(PincodeType.V2_DAY);
				}
			}
		}

		private bool _IsCheckHour;
		public bool IsCheckHour
		{
			get => this._IsCheckHour;
			set
			{
				this.Set(ref this._IsCheckHour, value);
				if (true == value)
				{
					this.ChangeIssueType(PincodeType.V2_HOUR);
				}
			}
		}

		private bool _IsCheckMin;
		public bool IsCheckMin
		{
			get => this._IsCheckMin;
			set
			{
				this.Set(ref this._IsCheckMin, value);
				if (true == value)
				{
					this.ChangeIssueType(PincodeType.V2_MINUTE);
				}
			}
		}

		private ResultExchangeKeyModel _PinCodeModel;
		/// <summary>
		/// Private, so views read only PinCode. Every assignment, including null, raises PinCode's
		/// change, so the shown code clears when ChangeIssueType, a successful send or InitData
		/// resets it.
		/// </summary>
		private ResultExchangeKeyModel PinCodeModel
		{
			get => this._PinCodeModel;
			set
			{
				this._PinCodeModel = value;
				this.RaisePropertyChanged(nameof(this.PinCode));
			}
		}

		/// <summary>
		/// Null while nothing is issued. Execute_PinCodeSendCommand returns early on null or
		/// whitespace.
		/// </summary>
		public string PinCode => this.PinCodeModel?.Pincode;

		private int _PinCodeLength;
		public int PinCodeLength
		{
			get => this._PinCodeLength;
			set => this.Set(ref this._PinCodeLength, value);
		}

		private string _PinCodeTypeTitle;
		public string PinCodeTypeTitle
		{
			get => this._PinCodeTypeTitle;
			set => this.Set(ref this._PinCodeTypeTitle, value);
		}

		/// <summary>
		/// Sent as IsNew in the issue request, and reset to false after a successful issue, in
		/// UpdateData and in InitData.
		/// </summary>
		private bool _IsNewPincode;
		public bool IsNewPincode
		{
			get => this._IsNewPincode;
			set => this.Set(ref this._IsNewPincode, value);
		}

		/// <summary>
		/// Read from the current property on every access, with no change notification of its own.
		/// </summary>
		public bool UseSlimKey => BindingSvc.CurrentProperty.UseSlimKey;

		/// <summary>
		/// One issuing window: a check-in and check-out pair, the limits for its type, and blackout
		/// lists exposed for binding. The setters enforce the rules, so callers just assign a
		/// stepped value; a rejected value leaves the old one in place.
		/// </summary>
		public class PinCodeInfo : GalaSoft.MvvmLight.ObservableObject
		{
			/// <summary>
			/// Lock offset string used to snap V2_DAY times to a fixed time of day. A null offset
			/// leaves times unchanged.
			/// </summary>
			private string DayTypeOffset;

			private DateTime? _CheckIn;
			public DateTime? CheckIn
			{
				get => this._CheckIn;
				set
				{
					// The test is true only when a current value exists and equals the new one.
					// From null, the comparison yields null and the setter goes on.
					if (true == this._CheckIn?.Equals(value))
						return;

					// A non-null time whose date falls inside any check-in blackout range is
					// dropped silently, and the old check-in stays.
					if (true == value.HasValue && IsContainsCheckInBlackOut(value.Value) == false)
					{
						// Day windows snap the time to the offset's time of day on the same date,
						// so stepping by days keeps the same hour and minute.
						if (PincodeType.V2_DAY == this.PinCodeType)
							value = ParseDayTypeOffset(value.Value, this.DayTypeOffset);

						this.Set(ref this._CheckIn, value);
						// A new check-in can put the existing check-out out of range. The
						// corrected value from IsValidCheckOut goes back through the CheckOut
						// setter, which snaps and validates it again.
						if (this.CheckOut.HasValue)
						{
							var tempTime = this.CheckOut.Value;
							if (IsValidCheckOut(ref tempTime) == false)
							{
								this.CheckOut = tempTime;
							}
						}
						// Recomputed after every accepted check-in, so the check-out blackouts
						// follow the current check-in.
						this.SetCheckOutBlackoutDates(value.Value);
					}
					else
					{
						// Null clears the check-in. It skips the blackout test and leaves the
						// check-out blackouts as they were.
						if (value == null)
						{
							this.Set(ref this._CheckIn, value);
						}
					}
				}
			}

			private DateTime? _CheckOut;
			public DateTime? CheckOut
			{
				get => this._CheckOut;
				set
				{
					if (true == this._CheckOut?.Equals(value))
						return;

					// After snapping, a value is stored only when it is outside the check-out
					// blackouts and within the type's limit. An out-of-range value is not clamped
					// here: the corrected tempTime is discarded and the old check-out stays.
					if (true == value.HasValue)
					{
						if (PincodeType.V2_DAY == this.PinCodeType)
							value = ParseDayTypeOffset(value.Value, this.DayTypeOffset);

						if (false == this.IsContainsCheckOutBlackOut(value.Value))
						{
							DateTime tempTime = value.Value;
							try
							{
								if (this.IsValidCheckOut(ref tempTime))
								{
									this.Set(ref this._CheckOut, tempTime);
								}
							}
							catch (Exception e)
							{
								// Exceptions raised while validating are logged, not rethrown, and
								// the old check-out stays.
								L.Error(L.T.APP, $"{e}");
							}
						}
					}
					else
					{
						// Null clears the check-out without any check.
						this.Set(ref this._CheckOut, value);
					}
				}
			}

			private DateTime _PushPinCodeStart;
			/// <summary>
			/// Start of the push window; the issue request covers this time plus the expiration
			/// minutes. It uses plain Set, so the one-minute step commands are not bounded by
			/// blackouts or limits.
			/// </summary>
			public DateTime PushPinCodeStart
			{
				get => this._PushPinCodeStart;
				set => this.Set(ref this._PushPinCodeStart, value);
			}

			private List<CalendarDateRange> _CheckInBlackoutDates;
			public List<CalendarDateRange> CheckInBlackoutDates
			{
				get => this._CheckInBlackoutDates;
				set => this.Set(ref this._CheckInBlackoutDates, value);
			}

			private List<CalendarDateRange> _CheckOutBlackoutDates;
			public List<CalendarDateRange> CheckOutBlackoutDates
			{
				get => this._CheckOutBlackoutDates;
				set => this.Set(ref this._CheckOutBlackoutDates, value);
			}

			/// <summary>
			/// Passed in by UpdateData, but replaced by PIN_CODE_V3 or PUSH_PIN_CODE when the
			/// version string says so. It is fixed after construction.
			/// </summary>
			public PincodeType PinCodeType { get; private set; }

			/// <summary>
			/// Pincode Version V3?
			/// </summary>
			public bool IsPinCodeV3 { get; private set; } = false;

			/// <summary>
			/// Push Pincode Issue V4?
			/// </summary>
			public bool IsPushPinCode { get; private set; } = false;

			/// <summary>
			/// Set for every type; only AllowInfinity decides which text it gets.
			/// </summary>
			public string PinCodeV3Description { get; private set; }

			public string PushPinCodeDescription { get; private set; }

			/// <summary>
			/// Pincode Infinty Allow?
			/// </summary>
			public bool AllowInfinity { get; private set; }

			/// <summary>
			/// Order matters here. The type and offset must be set before CheckIn and CheckOut
			/// because their setters read them. The blackout lists must be in place before CheckIn
			/// so its blackout test sees checkinRange. The version comparison ignores case, and a
			/// null version keeps the passed type.
			/// </summary>
			public PinCodeInfo(PincodeType type, string version, string offset, int expiration, bool allowInfinity, DateTime checkin, DateTime checkout
				, List<CalendarDateRange> checkinRange, List<CalendarDateRange> checkoutRange)
			{
				this.PinCodeType = type;
				this.IsPinCodeV3 = version?.Equals("V3", StringComparison.OrdinalIgnoreCase) ?? false;
				this.IsPushPinCode = version?.Equals("V4", StringComparison.OrdinalIgnoreCase) ?? false;

				this.DayTypeOffset = offset;

				this.AllowInfinity = allowInfinity;

				if (true == this.IsPinCodeV3)
				{
					this.PinCodeType = PincodeType.PIN_CODE_V3;
				}
				else if (true == this.IsPushPinCode)
				{
					this.PinCodeType = PincodeType.PUSH_PIN_CODE;
					// Only push windows get this text. It is formatted with the same expiration
					// value that Execute_PinCodeCommand adds as minutes.
					this.PushPinCodeDescription = string.Format(Resources.IssueKeyPushPinCodeDesc1, expiration);
				}

				this.CheckInBlackoutDates = checkinRange;
				this.CheckOutBlackoutDates = checkoutRange;

				// If checkin falls in a check-in blackout, CheckIn stays null here and the later
				// steps see no check-in.
				this.CheckIn = checkin;
				// Checked against the accepted check-in. An out-of-range checkout is rejected
				// rather than clamped, which leaves CheckOut null.
				this.CheckOut = checkout;

				// Runs again after both setters, so the checkoutRange argument is replaced. With a
				// check-in, it becomes the ranges for this type; without one, only the days before
				// today are blocked.
				this.SetCheckOutBlackoutDates(this.CheckIn);

				if (this.AllowInfinity)
				{
					this.PinCodeV3Description = Resources.IssueInfinityDesp;
				}
				else
				{
					this.PinCodeV3Description = Resources.IssueHourDesp4;
				}

				// Push windows start now, or at the check-in when that is still ahead; a null
				// check-in compares false and keeps now. Example: built at 10:00 with check-in at
				// 15:00, the start is 15:00.
				DateTime now = DateTime.Now;
				this.PushPinCodeStart = now;
				if (true == this.IsPushPinCode)
				{
					if (now <= this.CheckIn)
					{
						this.PushPinCodeStart = this.CheckIn.Value;
					}
				}
			}

			/// <summary>
			/// Compares dates only and includes both ends: a range from the 3rd to the 5th blocks
			/// any time on the 3rd, 4th or 5th.
			/// </summary>
			private bool IsContainsCheckInBlackOut(DateTime time)
			{
				var result = false;
				if (this.CheckInBlackoutDates != null)
				{
					foreach (var item in this.CheckInBlackoutDates)
					{
						if (item.Start.Date <= time.Date)
						{
							if (item.End.Date >= time.Date)
							{
								result = true;
								break;
							}
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Compares Start including its time of day but End by date only, both strictly. For a
			/// range from the 10th 14:00 to the 24th, a check-out on the 11th is blocked, while
			/// check-outs on the 10th and the 24th pass.
			/// </summary>
			private bool IsContainsCheckOutBlackOut(DateTime time)
			{
				var result = false;
				if (this.CheckOutBlackoutDates != null)
				{
					foreach (var item in this.CheckOutBlackoutDates)
					{
						if (DateTime.Compare(item.Start, time.Date) < 0)
						{
							if (DateTime.Compare(item.End.Date, time.Date) > 0)
							{
								result = true;
								break;
							}
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Returns true when time is usable. Otherwise it rewrites time to the nearest allowed
			/// value and returns false, and callers choose whether to keep that correction. A
			/// check-out at or before check-in becomes check-in plus one hour. Example for V2_HOUR:
			/// check-in 10:00 and check-out next day 12:00 exceeds 24 hours, so it becomes next day
			/// 10:00. Push windows and infinite V3 windows have no upper limit.
			/// </summary>
			private bool IsValidCheckOut(ref DateTime time)
			{
				if (this.CheckIn >= time)
				{
					time = this.CheckIn.Value.AddHours(1);
					return false;
				}
				switch (this.PinCodeType)
				{
					case PincodeType.V2_DAY:
						{
							if (time > this.CheckIn.Value.AddDays(14))
							{
								time = this.CheckIn.Value.AddDays(14);
								return false;
							}
							return true;
						}
					case PincodeType.V2_HOUR:
						{
							if (time > this.CheckIn.Value.AddHours(24))
							{
								time = this.CheckIn.Value.AddHours(24);
								return false;
							}
							return true;
						}
					case PincodeType.V2_MINUTE:
						{
							if (time > this.CheckIn.Value.AddMinutes(300))
							{
								time = this.CheckIn.Value.AddMinutes(300);
								return false;
							}
							return true;
						}
					case PincodeType.PIN_CODE_V3:
						{
							if (false == this.AllowInfinity)
							{
								if (time > this.CheckIn.Value.AddHours(120))
								{
									time = this.CheckIn.Value.AddHours(120);
									return false;
								}
							}
							return true;
						}
				}
				return true;
			}

			/// <summary>
			/// Rebuilds the check-out blackouts: everything before the check-in date, plus
			/// everything from check-in plus the type's limit up to a hundred years later. For
			/// V2_HOUR with check-in on the 5th at 10:00, the ranges end on the 4th at 23:59:59 and
			/// start on the 6th at 10:00.
			/// </summary>
			internal void SetCheckOutBlackoutDates(DateTime? checkin)
			{
				if (checkin.HasValue)
				{
					var time = checkin.Value;
					var blackoutDates = new List<CalendarDateRange>()
													{
														new CalendarDateRange(DateTime.MinValue, time.Date.AddSeconds(-1)),
													};
					switch (this.PinCodeType)
					{
						case PincodeType.V2_DAY:
							blackoutDates.Add(new CalendarDateRange(time.AddDays(14), time.Date.AddYears(100)));
							break;
						case PincodeType.V2_HOUR:
							blackoutDates.Add(new CalendarDateRange(time.AddHours(24), time.Date.AddYears(100)));
							break;
						case PincodeType.V2_MINUTE:
							blackoutDates.Add(new CalendarDateRange(time.AddMinutes(300), time.Date.AddYears(100)));
							break;
						// Finite V3 windows block from one day past the 120-hour limit. Infinite
						// V3 and push windows get only a single range a century out, so they have
						// no practical upper bound.
						case PincodeType.PIN_CODE_V3:
							if (true == this.AllowInfinity)
								blackoutDates.Add(new CalendarDateRange(time.Date.AddYears(100), time.Date.AddYears(100)));
							else
								blackoutDates.Add(new CalendarDateRange(time.AddHours(120).AddDays(1), time.Date.AddYears(100)));
							break;
						case PincodeType.PUSH_PIN_CODE:
							blackoutDates.Add(new CalendarDateRange(time.Date.AddYears(100), time.Date.AddYears(100)));
							break;
					}
					this.CheckOutBlackoutDates = blackoutDates;
				}
				else
				{
					// With no check-in, only the days before today are blocked.
					this.CheckOutBlackoutDates = new List<CalendarDateRange> { new CalendarDateRange(DateTime.MinValue, DateTime.Today.Date.AddSeconds(-1)), };
				}
			}
		}

		/// <summary>
		/// Takes the date from datetime and the time from offset: all but the last two characters
		/// are the hours and the last two the minutes, so "930" on the 4th gives the 4th at 9:30.
		/// The date is written by ToShortDateStringInvariant and read back with DateTime.Parse. The
		/// offset needs at least two characters.
		/// </summary>
		private static DateTime ParseDayTypeOffset(DateTime datetime, string offset)
		{
			if (offset != null)
			{
				return DateTime.Parse($"{datetime.ToShortDateStringInvariant()} {offset.Substring(0, offset.Length - 2)}:{offset.Substring(offset.Length - 2, 2)}");
			}
			else
			{
				return datetime;
			}
		}
		/// <summary>
		/// Loads a guest, room and booking into the screen and rebuilds all three windows; it must
		/// run before either command. checkIn must have a value once the offset check passes, since
		/// it is then read with .Value.
		/// </summary>
		internal void UpdateData(BookingModel curBook, string name, string phoneNumber, Country country, string roomId, DateTime? checkIn, DateTime? checkOut
			, List<CalendarDateRange> checkinRange, List<CalendarDateRange> checkoutRange, List<CommonDoorModel> commonDoor
			, Action<BookingModel> callback_bookChanged = null)
		{
			this.RoomId = roomId;
			this.Name = string.IsNullOrWhiteSpace(name) ? Resources.Guest : name;

			this.SetPhoneNumberIfNeeded(phoneNumber);

			this.Country = country;
			BookingCheckIn = checkIn;
			BookingCheckOut = checkOut;
			this.CurrentBooking = curBook;
			this.Callback_bookChanged = callback_bookChanged;
			this.CommonDoors = commonDoor;
			// With slim keys or the SelectCommonDoors setting, all common doors start selected.
			// Otherwise their incoming IsSelected values stay.
			if (true == this.UseSlimKey || Settings.Default.SelectCommonDoors)
			{
				this.CommonDoors?.ForEach(it => it.IsSelected = true);
			}

			this.IsNewPincode = false;

			this._pinCodeExpiration = BindingSvc.CurrentProperty.PushPinCodeExpiration;

			bool allowInfinity = BindingSvc.CurrentProperty.AllowInfinityPincode;
			string pincodeVersion, pincodeOffset;

			// The room's lock value wins for each field. Any field the lock lacks, or a missing
			// room or lock, falls back to the property's value.
			RoomModel dr = BindingSvc.CurrentProperty.FindRoom(roomId);
			if (dr == null)
			{
				this.PinCodeLength = BindingSvc.CurrentProperty.PincodeLength;
				pincodeVersion = BindingSvc.CurrentProperty.PincodeVersion;
				pincodeOffset = BindingSvc.CurrentProperty.PincodeDayTypeOffset;
			}
			else
			{
				this.PinCodeLength = dr.Doorlock?.PincodeLength ?? BindingSvc.CurrentProperty.PincodeLength;
				pincodeVersion = dr.Doorlock?.PincodeVersion ?? BindingSvc.CurrentProperty.PincodeVersion;
				pincodeOffset = dr.Doorlock?.PincodeDayTypeOffset ?? BindingSvc.CurrentProperty.PincodeDayTypeOffset;
			}

			var now = DateTime.Now;
			// Without an offset, no window is built and the method returns here, after the guest
			// fields were already updated. The three infos keep whatever they held before.
			if (pincodeOffset == null)
			{
				L.Error(L.T.APP, $"Pincode DayTypeOffset is Null");
				return;
			}
			DateTime dayCheckin;
			// Day check-in is the later of now and the booking check-in, snapped to the offset.
			// Example with offset "1100", booking check-in tomorrow 09:00 and check-out three days
			// later: check-in becomes tomorrow 11:00. Since the booking ends before the 14-day
			// cap, check-out becomes its own date at 11:00.
			if (now >= checkIn)
			{
				dayCheckin = ParseDayTypeOffset(now, pincodeOffset);
			}
			else
			{
				dayCheckin = ParseDayTypeOffset(checkIn.Value, pincodeOffset);
			}
			var dayCheckout = ParseDayTypeOffset(dayCheckin.AddDays(14), pincodeOffset);
			if (checkOut < dayCheckout)
			{
				dayCheckout = ParseDayTypeOffset(checkOut.Value, pincodeOffset);
			}
			// The day info is built first because its PinCodeType, resolved from the version,
			// decides how the hour window is derived below.
			this._dayTimeInfo = new PinCodeInfo(PincodeType.V2_DAY, pincodeVersion, pincodeOffset, this._pinCodeExpiration, allowInfinity, dayCheckin, dayCheckout, checkinRange, checkoutRange);

			// With TimeSetting on and a plain V2 lock, the hour window is a fixed stay from 14:00
			// on the check-in date to 11:00 the next day (14:00 plus 21 hours). V3 and push locks
			// instead use the booking hours, truncated to the full hour.
			if (Settings.Default.TimeSetting)
			{
				DateTime tempHCheckin, tempHCheckout;
				if (PincodeType.V2_DAY == this._dayTimeInfo.PinCodeType)
				{
					tempHCheckin = new DateTime(checkIn.Value.Year, checkIn.Value.Month, checkIn.Value.Day, 14, 0, 0);
					var add1day = tempHCheckin.AddHours(21);
					tempHCheckout = new DateTime(add1day.Year, add1day.Month, add1day.Day, add1day.Hour, 0, 0);
				}
				else
				{
					tempHCheckin = new DateTime(checkIn.Value.Year, checkIn.Value.Month, checkIn.Value.Day, checkIn.Value.Hour, 0, 0);
					tempHCheckout = new DateTime(checkOut.Value.Year, checkOut.Value.Month, checkOut.Value.Day, checkOut.Value.Hour, 0, 0);
				}
				// Blocks check-out before the check-in date. The constructor later replaces this
				// list through SetCheckOutBlackoutDates.
				List<CalendarDateRange> checkoutBlackoutDates = new List<CalendarDateRange>();
				checkoutBlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, tempHCheckin.Date.AddSeconds(-1)));

				this._hourTimeInfo = new PinCodeInfo(PincodeType.V2_HOUR, pincodeVersion, pincodeOffset, this._pinCodeExpiration, allowInfinity
					, tempHCheckin, tempHCheckout, checkinRange, checkoutBlackoutDates);
			}
			else
			{
				// Without TimeSetting, the hour window starts at the booking check-in hour. Plain
				// V2 locks end 24 hours later on the hour; other locks end at the booking
				// check-out hour.
				DateTime tempHCheckin = new DateTime(checkIn.Value.Year, checkIn.Value.Month, checkIn.Value.Day, checkIn.Value.Hour, 0, 0);
				DateTime tempHCheckout;
				if (PincodeType.V2_DAY == this._dayTimeInfo.PinCodeType)
				{
					var tmpCI = checkIn.Value.AddHours(24);
					tempHCheckout = new DateTime(tmpCI.Year, tmpCI.Month, tmpCI.Day, tmpCI.Hour, 0, 0);
				}
				else
				{
					tempHCheckout = new DateTime(checkOut.Value.Year, checkOut.Value.Month, checkOut.Value.Day, checkOut.Value.Hour, 0, 0);
				}
				List<CalendarDateRange> checkoutBlackoutDates = new List<CalendarDateRange>();
				checkoutBlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, tempHCheckin.Date.AddSeconds(-1)));

				this._hourTimeInfo = new PinCodeInfo(PincodeType.V2_HOUR, pincodeVersion, pincodeOffset, this._pinCodeExpiration, allowInfinity
					, tempHCheckin, tempHCheckout, checkinRange, checkoutBlackoutDates);
			}

			// Ten-minute window: minutes are floored to a multiple of ten, seconds are dropped,
			// then 300 minutes are added. Example: 09:47:30 becomes 09:40 and the window ends at
			// 14:40.
			DateTime tempMCheckin = new DateTime(checkIn.Value.Year, checkIn.Value.Month, checkIn.Value.Day
				, checkIn.Value.Hour, checkIn.Value.Minute / 10 * 10, second: 0);
			DateTime tempTemp = tempMCheckin.AddMinutes(300);
			DateTime tempMCheckout = new DateTime(tempTemp.Year, tempTemp.Month, tempTemp.Day, tempTemp.Hour, tempTemp.Minute / 10 * 10, second: 0);

			var checkoutMinBlackoutDates = new List<CalendarDateRange>();
			checkoutMinBlackoutDates.Add(new CalendarDateRange(DateTime.MinValue, tempMCheckin.Date.AddSeconds(-1)));

			this._minTimeInfo = new PinCodeInfo(PincodeType.V2_MINUTE, pincodeVersion, pincodeOffset, this._pinCodeExpiration
				, allowInfinity, tempMCheckin, tempMCheckout, checkinRange, checkoutMinBlackoutDates);

			// All three infos share the version, so the hour info's type stands for all of them.
			// For plain V2, setting IsCheckDay to true always reruns ChangeIssueType, which
			// selects the day window and clears any issued code. V3 and push select the hour
			// window directly, with no flag set.
			switch (this._hourTimeInfo.PinCodeType)
			{
				case PincodeType.V2_DAY:
				case PincodeType.V2_HOUR:
				case PincodeType.V2_MINUTE:
					this.IsTimeInputReadOnly = false;
					this.IsCheckDay = true;
					break;
				case PincodeType.PIN_CODE_V3:
					this.IsTimeInputReadOnly = true;
					this.IsCheckDay = false;

					// Setting null first makes the next assignment raise a change even when the
					// same instance was already selected, since Set raises nothing for an equal
					// value.
					this.CurrentPinCodeInfo = null;
					this.CurrentPinCodeInfo = this._hourTimeInfo;
					this.PinCodeTypeTitle = Resources.DateRangeHour;
					break;
				case PincodeType.PUSH_PIN_CODE:
					this.IsTimeInputReadOnly = false;
					this.IsCheckDay = false;

					this.CurrentPinCodeInfo = null;
					this.CurrentPinCodeInfo = this._hourTimeInfo;
					this.PinCodeTypeTitle = Resources.DateRangeInputTitle;
					break;
			}
		}

		private PinCodeInfo _currentPinCodeInfo;
		public PinCodeInfo CurrentPinCodeInfo
		{
			get => this._currentPinCodeInfo;
			set => this.Set(ref this._currentPinCodeInfo, value);
		}

		private bool _isTimeInputReadOnly;
		/// <summary>
		/// Only UpdateData sets this, and only V3 windows make it true.
		/// </summary>
		public bool IsTimeInputReadOnly
		{
			get => this._isTimeInputReadOnly;
			private set
			{
				this.Set(ref this._isTimeInputReadOnly, value);
				this.RaisePropertyChanged(nameof(this.IsTimeInputReadOnly));
			}
		}

		/// <summary>
		/// Built by UpdateData and reused by ChangeIssueType, so switching types keeps each
		/// window's edits.
		/// </summary>
		PinCodeInfo _dayTimeInfo;
		PinCodeInfo _hourTimeInfo;
		PinCodeInfo _minTimeInfo;

		/// <summary>
		/// Push code lifetime from the current property, added as minutes to PushPinCodeStart when
		/// issuing.
		/// </summary>
		int _pinCodeExpiration;

		private ICommand _PinCodeCommand;
		public ICommand PinCodeCommand => this._PinCodeCommand ?? (this._PinCodeCommand = new RelayCommand<object>(this.Execute_PinCodeCommand, canExecute: null));

		/// <summary>
		/// Issues a code for the current window. Without a booking, it first creates one for the
		/// room and this window. If issuing then fails, it deletes that booking again, so a failed
		/// issue leaves no booking behind.
		/// </summary>
		private async void Execute_PinCodeCommand(object args)
		{
			L.Debug(L.T.LS, $"PinCodeExecute : {args}");
			var isTodayIssue = false;
			this.IsErrorRange = false;
			this.IsErrorPhoneWrong = false;
			{
				if (null == this.CurrentBooking)
				{
					if (false == this.CurrentPinCodeInfo.CheckIn.HasValue || false == this.CurrentPinCodeInfo.CheckOut.HasValue)
					{
						this.IsErrorRange = true;
						PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, PopupType.INFO);
						return;
					}
					// Marks that the booking is created in this call. It also skips the check
					// against booking dates, which do not exist yet.
					isTodayIssue = true;
				}
				try
				{
					this.IsInValidGuest();

					var phone = string.Empty;
					// The phone is parsed with the country code only when IsErrorPhone is clear.
					// The parsed number in phone is what the server receives.
					if (false == this.IsErrorPhone)
					{
						if (false == Util.PhoneNumberParse(this.Country._code, this.PhoneNumber, out phone))
						{
							this.IsErrorPhoneWrong = true;
						}
					}

					if (false == isTodayIssue)
					{
						// With an existing booking, the window must lie inside the booking dates
						// and within the type's limit. IsInValidDate records the outcome in
						// IsErrorRange, which is tested below.
						this.IsInValidDate();
					}
					else
					{
						this.IsErrorRange = this.IsInValidDateLimit();
						if (true == this.IsErrorRange)
						{
							PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, PopupType.INFO);
						}
					}

					// Check Empty 
					if (true == this.IsErrorPhone
                        || true == this.IsErrorName
                        || true == this.IsErrorRange
                        || true == this.IsErrorPhoneWrong)
					{
						return;
					}

					this.IsBusy = true;

					var server = ServerManager.GetInstance();

					if (null == this.CurrentBooking)
					{
						var (result, obj) = await server.RequestBookingCreate(BindingSvc.CurrentProperty.HotelId
							, this.Name, null, phone, null, new List<string>() { this.RoomId }, this.CurrentPinCodeInfo.CheckIn.Value, this.CurrentPinCodeInfo.CheckOut.Value
							, Settings.Default.OverwritePreviousBooking);
						if (true == result)
						{
							this.CurrentBooking = obj as BookingModel;
							this.BookingCheckIn = this.CurrentBooking.CheckIn;
							this.BookingCheckOut = this.CurrentBooking.CheckOut;

							if (this.Callback_bookChanged != null)
							{
								// The callback runs on the UI dispatcher, and awaiting the
								// returned operation waits until it has run.
								await System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
								{
									this.Callback_bookChanged(this.CurrentBooking);
								}));
							}
						}
						else
						{
							// Booking creation failed, so no issue request is sent.
							PopupManagerInstance.ShowMessage(Resources.ExistTime, null, PopupType.INFO);
							return;
						}
					}

					string type;
					// The request type comes from the selected flag. With none set, as for V3 and
					// push windows, it is "hour".
					if (this.IsCheckDay)
						type = "day";
					else if (this.IsCheckHour)
						type = "hour";
					else if (this.IsCheckMin)
						type = "10mins";
					else
						type = "hour";

					var request = new RequestPinCodeV2()
					{
						Phone = phone,
						UserName = this.Name,
						Type = type,
						IsNew = this.IsNewPincode,
						IsSync = false,
						RequestQr = false,
					};
					// 일시 설정
					if (PincodeType.PUSH_PIN_CODE == this.CurrentPinCodeInfo.PinCodeType)
					{
						// Push codes are always sent as "hour", with a window from
						// PushPinCodeStart to that time plus the expiration minutes. Other types
						// send the window's own check-in and check-out.
						request.Type = "hour";
						request.SetCheckInOut(this.CurrentPinCodeInfo.PushPinCodeStart, this.CurrentPinCodeInfo.PushPinCodeStart.AddMinutes(this._pinCodeExpiration));
					}
					else
					{
						request.SetCheckInOut(this.CurrentPinCodeInfo.CheckIn, this.CurrentPinCodeInfo.CheckOut);
					}

					var res = await server.RequestPincodeIssue(BindingSvc.CurrentProperty.HotelId, this.CurrentBooking.Id, request);
					if (true == res.Item1)
					{
						// Storing the model raises PinCode, so the code shows and the send command
						// passes its guard.
						this.PinCodeModel = res.Item2 as ResultExchangeKeyModel;

						// BookingModel에 pincodeId가 없어서 새로운 booking을 가져옵니다.
						var (resultQuery, obj) = await server.RequestBookingDetail(BindingSvc.CurrentProperty.HotelId, this.CurrentBooking.Id);
						if (true == resultQuery)
						{
							var book = obj as BookingModel;
							if (null != book)
							{
								this.CurrentBooking = book;
							}
						}
						await this.OnIssueKeyComplete();

						PopupManagerInstance.ShowMessage(string.Format(Resources.PincodeComplated, this.CurrentBooking.Room.Name), Resources.PincodeComplatedTitle, PopupType.INFO);

						this.IsNewPincode = false;
					}
					else
					{
						// Only a booking created earlier in this call is deleted and cleared.
						if (isTodayIssue)
						{
							await server.RequestDeleteBooking(BindingSvc.CurrentProperty.HotelId, this.CurrentBooking.Id);
							this.CurrentBooking = null;
						}
						this.IsBusy = false;
						// The failure payload's text picks the message: "422" and "409" each get
						// their own, and anything else gets the generic error.
						if (null != res.Item2 && res.Item2.ToString().Equals("422"))
						{
							PopupManagerInstance.ShowMessage(Resources.IssueKeyOverCount, Resources.IssueKeyOverCountTitle, PopupType.INFO);
						}
						else if (null != res.Item2 && res.Item2.ToString().Equals("409"))
						{
							PopupManagerInstance.ShowMessage(Resources.PincodeFailMessage, null, PopupType.INFO);
						}
						else
						{
							PopupManagerInstance.ShowError();
						}
					}
				}
				catch (Exception e)
				{
					L.Error(L.T.APP, $"{e}");
					PopupManagerInstance.ShowError();
				}
				finally
				{
					// Clears IsBusy on every exit from the try, whether by return, success,
					// failure or exception.
					this.IsBusy = false;
				}
			}
		}

		private ICommand _PinCodeSendCommand;
		public ICommand PinCodeSendCommand => this._PinCodeSendCommand ?? (this._PinCodeSendCommand = new RelayCommand<object>(this.Execute_PinCodeSendCommand, canExecute: null));

		/// <summary>
		/// Sends the issued code to the guest's phone together with the chosen common doors. It
		/// returns early when there is no code, no country, an empty phone, the placeholder phone
		/// text, or a phone that fails to parse.
		/// </summary>
		private async void Execute_PinCodeSendCommand(object args)
		{
			try
			{
				if (null == this.PinCode || true == string.IsNullOrWhiteSpace(this.PinCode))
				{
					return;
				}

				this.IsErrorPhone = false; 	// 전화번호 에러 표시
				this.IsErrorPhoneWrong = false; // 전화번호 채널에 따른 에러 표시
				{
					this.IsErrorPhone = (null == this.Country) || (true == string.IsNullOrWhiteSpace(this.PhoneNumber)) || (Resources.GuestPhoneNumber == this.PhoneNumber);

					var phone = string.Empty;
					if (false == this.IsErrorPhone)
					{
						if (false == Util.PhoneNumberParse(this.Country._code, this.PhoneNumber, out phone))
						{
							this.IsErrorPhoneWrong = true;
						}
					}

					if (true == this.IsErrorPhone || true == this.IsErrorPhoneWrong)
					{
						L.Debug(L.T.APP, $"IsErrorPhone: {this.IsErrorPhone}, IsErrorPhoneWrong: {this.IsErrorPhoneWrong}");
						return;
					}
				}

				// With slim keys, every common door's CardIndex is sent regardless of selection;
				// otherwise only the selected ones are. The query is lazy and runs at ToList
				// below.
				var refCodes = BindingSvc.CurrentProperty.UseSlimKey ? this.CommonDoors.Select(o => $"{o.CardIndex}")
					: this.CommonDoors.Where(o => true == o.IsSelected).Select(o => $"{o.CardIndex}");

				this.IsBusy = true;

				if (true == await ServerManager.GetInstance().RequestNotifyPinCode(BindingSvc.CurrentProperty.HotelId, this.CurrentBooking.Id, this.PinCodeModel.PinCodeId, refCodes.ToList()))
				{
					PopupManagerInstance.ShowMessage(Resources.SmsCompleted, Resources.SmsCompltedTitle, PopupType.INFO);
					// Clearing the model makes PinCode null, so a repeated send returns at the
					// guard until a new code is issued.
					this.PinCodeModel = null;
				}
				else
				{
					PopupManagerInstance.ShowError();
				}
			}
			catch (Exception e)
			{
				L.Error(L.T.APP, $"{e}");
				PopupManagerInstance.ShowError();
			}
			finally
			{
				this.IsBusy = false;
			}
		}

		/// <summary>
		/// Day windows step by one day, V3 windows by one hour, hour windows by one hour, and minute
		/// and push windows by 10 minutes. Each value still passes through the setter's blackout and
		/// limit checks.
		/// </summary>
		public override void CheckInDownCmdExcute()
		{
			if (this.IsCheckDay || (this.CurrentPinCodeInfo?.IsPinCodeV3 ?? false))
			{
				this.CurrentPinCodeInfo.CheckIn = this.IsCheckDay ? this.CurrentPinCodeInfo.CheckIn.Value.AddDays(-1) : this.CurrentPinCodeInfo.CheckIn.Value.AddHours(-1);
			}
			else if (this.IsCheckHour)
			{
				this.CurrentPinCodeInfo.CheckIn = this.CurrentPinCodeInfo.CheckIn.Value.AddHours(-1);
			}
			else if (this.IsCheckMin || (this.CurrentPinCodeInfo?.IsPushPinCode ?? false))
			{
				this.CurrentPinCodeInfo.CheckIn = this.CurrentPinCodeInfo.CheckIn.Value.AddMinutes(-10);
			}
		}

		/// <summary>
		/// Uses the same branch order as CheckInDownCmdExcute. A step the setter rejects, such as
		/// one into a blackout date, leaves the check-in unchanged, so further clicks there do
		/// nothing.
		/// </summary>
		public override void CheckInUpCmdExcute()
		{
			if (this.IsCheckDay || (this.CurrentPinCodeInfo?.IsPinCodeV3 ?? false))
			{
				this.CurrentPinCodeInfo.CheckIn = this.IsCheckDay ? this.CurrentPinCodeInfo.CheckIn.Value.AddDays(1) : this.CurrentPinCodeInfo.CheckIn.Value.AddHours(1);
			}
			else if (this.IsCheckHour)
			{
				this.CurrentPinCodeInfo.CheckIn = this.CurrentPinCodeInfo.CheckIn.Value.AddHours(1);
			}
			else if (this.IsCheckMin || (this.CurrentPinCodeInfo?.IsPushPinCode ?? false))
			{
				this.CurrentPinCodeInfo.CheckIn = this.CurrentPinCodeInfo.CheckIn.Value.AddMinutes(10);
			}
		}

		/// <summary>
		/// Check-out steps go through the CheckOut setter, which rejects rather than clamps a value
		/// past the limit or at or before check-in. The check-out therefore stops at the last
		/// allowed step.
		/// </summary>
		public override void CheckOutDownCmdExcute()
		{
			if (this.IsCheckDay || (this.CurrentPinCodeInfo?.IsPinCodeV3 ?? false))
			{
				this.CurrentPinCodeInfo.CheckOut = this.IsCheckDay ? this.CurrentPinCodeInfo.CheckOut.Value.AddDays(-1) : this.CurrentPinCodeInfo.CheckOut.Value.AddHours(-1);
			}
			else if (this.IsCheckHour)
			{
				this.CurrentPinCodeInfo.CheckOut = this.CurrentPinCodeInfo.CheckOut.Value.AddHours(-1);
			}
			else if (this.IsCheckMin || (this.CurrentPinCodeInfo?.IsPushPinCode ?? false))
			{
				this.CurrentPinCodeInfo.CheckOut = this.CurrentPinCodeInfo.CheckOut.Value.AddMinutes(-10);
			}
		}

		/// <summary>
		/// With no flag set and neither V3 nor push active, none of the four step methods changes
		/// anything.
		/// </summary>
		public override void CheckOutUpCmdExcute()
		{
			if (this.IsCheckDay || (this.CurrentPinCodeInfo?.IsPinCodeV3 ?? false))
			{
				this.CurrentPinCodeInfo.CheckOut = this.IsCheckDay ? this.CurrentPinCodeInfo.CheckOut.Value.AddDays(1) : this.CurrentPinCodeInfo.CheckOut.Value.AddHours(1);
			}
			else if (this.IsCheckHour)
			{
				this.CurrentPinCodeInfo.CheckOut = this.CurrentPinCodeInfo.CheckOut.Value.AddHours(1);
			}
			else if (this.IsCheckMin || (this.CurrentPinCodeInfo?.IsPushPinCode ?? false))
			{
				this.CurrentPinCodeInfo.CheckOut = this.CurrentPinCodeInfo.CheckOut.Value.AddMinutes(10);
			}
		}

		private ICommand _PushPinCodeDownCommand;
		public ICommand PushPinCodeDownCommand => this._PushPinCodeDownCommand ?? (this._PushPinCodeDownCommand = new RelayCommand<object>(this.ExecutePushPinCodeDownCommand, canExecute: null));
		/// <summary>
		/// One-minute steps on the push start, with no bounds; Execute_PinCodeCommand sends
		/// whatever start results.
		/// </summary>
		private void ExecutePushPinCodeDownCommand(object args)
		{
			this.CurrentPinCodeInfo.PushPinCodeStart = this.CurrentPinCodeInfo.PushPinCodeStart.AddMinutes(-1);
		}

		private ICommand _PushPinCodeUpCommand;
		public ICommand PushPinCodeUpCommand => this._PushPinCodeUpCommand ?? (this._PushPinCodeUpCommand = new RelayCommand<object>(this.ExecutePushPinCodeUpCommand, canExecute: null));
		private void ExecutePushPinCodeUpCommand(object args)
		{
			this.CurrentPinCodeInfo.PushPinCodeStart = this.CurrentPinCodeInfo.PushPinCodeStart.AddMinutes(1);
		}

		/// <summary>
		/// Clears all error flags and any issued code, so a code is never left shown for a
		/// different window. Clearing the other two flags with false does not recurse, since their
		/// setters act only on true.
		/// </summary>
		private void ChangeIssueType(PincodeType type)
		{
			this.IsErrorPhone = false;
			this.IsErrorName = false;
			this.IsErrorPhoneWrong = false;
			this.IsErrorRange = false;
			// 비밀번호 생성 후 날짜 시간 변경시에 비밀번호 지우기
			this.PinCodeModel = null;

			switch (type)
			{
				case PincodeType.V2_DAY:
					this.IsCheckHour = false;
					this.IsCheckMin = false;
					this.PinCodeTypeTitle = Resources.DateRangeDay;
					this.CurrentPinCodeInfo = null;
					this.CurrentPinCodeInfo = this._dayTimeInfo;
					// Blackouts are recomputed on each switch from the window's current check-in.
					// For the day window this happens after it is selected; for hour and minute,
					// before.
					this._dayTimeInfo.SetCheckOutBlackoutDates(this._dayTimeInfo.CheckIn);
					break;
				case PincodeType.V2_HOUR:
					this.IsCheckDay = false;
					this.IsCheckMin = false;
					this.PinCodeTypeTitle = Resources.DateRangeHour;
					this.CurrentPinCodeInfo = null;
					this._hourTimeInfo.SetCheckOutBlackoutDates(this._hourTimeInfo.CheckIn);
					this.CurrentPinCodeInfo = this._hourTimeInfo;
					break;
				case PincodeType.V2_MINUTE:
					this.IsCheckDay = false;
					this.IsCheckHour = false;
					this.PinCodeTypeTitle = Resources.DateRangeMin;
					this.CurrentPinCodeInfo = null;
					this._minTimeInfo.SetCheckOutBlackoutDates(this._minTimeInfo.CheckIn);
					this.CurrentPinCodeInfo = this._minTimeInfo;
					break;
			}
		}

		/// <summary>
		/// 날짜 체크
		/// true : 잘못된 일시, false : 옳바른 일시
		/// </summary>
		/// <returns></returns>
		private bool IsInValidDate()
		{
			if (false == this.CurrentPinCodeInfo.CheckIn.HasValue || false == this.CurrentPinCodeInfo.CheckOut.HasValue)
			{
				this.IsErrorRange = true;
				return true;
			}

			// Null booking dates compare false, so only dates that exist can fail this test.
			// Example: booking from the 1st to the 5th with a window from the 2nd to the 6th fails
			// because the check-out is later.
			this.IsErrorRange = this.BookingCheckIn > this.CurrentPinCodeInfo.CheckIn || this.BookingCheckOut < this.CurrentPinCodeInfo.CheckOut;

			if (true == this.IsErrorRange)
			{
				PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, PopupType.INFO);
				return this.IsErrorRange;
			}

			// 설정된 시간 체크
			this.IsErrorRange = this.IsInValidDateLimit();
			if (this.IsErrorRange)
			{
				PopupManagerInstance.ShowMessage(Resources.TimeWrong, null, PopupType.INFO);
			}
			return this.IsErrorRange;
		}

		/// <summary>
		/// Uses the same limits as IsValidCheckOut, tested with strict greater-than, so a window
		/// exactly at the limit passes: a day window from the 1st 11:00 to the 15th 11:00 is valid.
		/// Push windows are never rejected here.
		/// </summary>
		private bool IsInValidDateLimit()
		{
			switch (this.CurrentPinCodeInfo.PinCodeType)
			{
				case PincodeType.PIN_CODE_V3:
					if (false == this.CurrentPinCodeInfo.AllowInfinity)
					{
						if (this.CurrentPinCodeInfo.CheckOut.Value > this.CurrentPinCodeInfo.CheckIn.Value.AddHours(120))
						{
							return true;
						}
					}
					break;
				case PincodeType.V2_DAY:
					if (this.CurrentPinCodeInfo.CheckOut.Value > this.CurrentPinCodeInfo.CheckIn.Value.AddDays(14))
					{
						return true;
					}
					break;
				case PincodeType.V2_HOUR:
					if (this.CurrentPinCodeInfo.CheckOut.Value > this.CurrentPinCodeInfo.CheckIn.Value.AddHours(24))
					{
						return true;
					}
					break;
				case PincodeType.V2_MINUTE:
					if (this.CurrentPinCodeInfo.CheckOut.Value > this.CurrentPinCodeInfo.CheckIn.Value.AddMinutes(300))
					{
						return true;
					}
					break;
			}
			return false;
		}

		/// <summary>
		/// Clears the guest inputs and any issued code after the base reset. The three windows and
		/// CurrentPinCodeInfo remain until UpdateData runs again.
		/// </summary>
		public override void InitData()
		{
			base.InitData();

			this.Name = string.Empty;
			this.PhoneNumber = string.Empty;

			this.PinCodeModel = null;
			this.IsNewPincode = false;
		}
	}
}
