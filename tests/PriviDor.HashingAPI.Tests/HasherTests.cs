using System;
using System.Collections.Generic;
using System.Linq;
using PriviDor.HashingAPI;
using Xunit;

namespace PriviDor.HashingAPI.Tests
{
	public class HasherTests
	{
		/// <summary>
		/// The sender's leading 1 and the recipient's bare ten digits normalise to the same
		/// participant. Subject and text are padded so that trimming is exercised.
		/// </summary>
		private static Record Chat(string id = "r1") => new Record
		{
			Id = id,
			Type = RecordType.Chat,
			Sender = "15551234567",
			Recipients = new List<string> { "bob", "5551234567" },
			Subject = "  Hi  ",
			Text = " hello ",
			Attachments = new List<string> { "a.jpg", "b.png" },
			DateTime = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Unspecified)
		};

		[Fact]
		public void RecordIsHashedWithDailyAndMasterThreadIds()
		{
			// Hashed string: "5551234567bob" + "Hi" + "hello" + "a.jpgb.png" + "1704164645000".
			var result = Hasher.HashRecord(Chat());

			// The date string 1704164645000 is milliseconds since 1970 for 2024-01-02 03:04:05
			// read as UTC. So an Unspecified kind is taken as UTC. The participants "5551234567"
			// and "bob" appear once each, sorted.
			Assert.True(result.Success);
			Assert.Equal("r1", result.Id);
			Assert.Equal(string.Empty, result.Message);
			// The expected digests are pinned, so any change to normalisation or field order shows
			// up here.
			Assert.Equal("63d566e184fee6ff32143190cc836b87", result.Md5Hash);
			Assert.Equal("e985b4113edb79360fba56be1ce29da58e79975e", result.Sha1Hash);
			Assert.Equal("4a1c62eb990555e485f83e06a9b99385", result.DailyThreadId);
			Assert.Equal("61b1e2a86b533c55604693a53e7d7fca", result.MasterThreadId);
		}

		[Fact]
		public void ParticipantsAreNormalisedAndGroupsThreadBySubject()
		{
			var reordered = Chat();
			reordered.Sender = "bob";
			// Order and duplicates do not matter, because participants are normalised,
			// deduplicated and sorted before hashing.
			reordered.Recipients = new List<string> { "5551234567", "15551234567", "bob" };
			Assert.Equal(Hasher.HashRecord(Chat()).Md5Hash, Hasher.HashRecord(reordered).Md5Hash);

			var plus = Chat();
			// A "+" prefix is not normalised like a bare leading 1, so the thread changes.
			plus.Sender = "+15551234567";
			Assert.NotEqual(Hasher.HashRecord(Chat()).MasterThreadId, Hasher.HashRecord(plus).MasterThreadId);

			var group = Chat();
			group.Type = RecordType.Group;
			group.Subject = " Team ";
			var groupResult = Hasher.HashRecord(group);
			Assert.Equal("ac848fa228f49ba2b8a5fbd76596817d", groupResult.MasterThreadId);
			Assert.Equal("234a71c66f6f15668c7859adbcef5e43", groupResult.DailyThreadId);
		}

		[Fact]
		public void MissingDataSwitchesThreadIdsOffAndBadRecordsFail()
		{
			var call = Chat();
			// A call gets a master thread id but no daily one.
			call.Type = RecordType.Call;
			var callResult = Hasher.HashRecord(call);
			Assert.True(callResult.Success);
			Assert.Equal(string.Empty, callResult.DailyThreadId);
			Assert.NotEqual(string.Empty, callResult.MasterThreadId);

			var undated = Chat();
			// DateTime.MinValue counts as no date. The record still succeeds, with a warning.
			undated.DateTime = DateTime.MinValue;
			var undatedResult = Hasher.HashRecord(undated);
			Assert.Equal(string.Empty, undatedResult.DailyThreadId);
			Assert.StartsWith("WARNING: dateTime field is not provided.", undatedResult.Message);

			var anonymous = Chat();
			anonymous.Sender = string.Empty;
			anonymous.Recipients = null;
			anonymous.Subject = null;
			var anonymousResult = Hasher.HashRecord(anonymous);
			Assert.True(anonymousResult.Success);
			Assert.Equal(string.Empty, anonymousResult.DailyThreadId);
			Assert.Equal(string.Empty, anonymousResult.MasterThreadId);

			var noId = Chat(id: "");
			var invalid = Chat();
			invalid.Type = RecordType.Invalid;
			// There is one result per input, in order. A null record yields a result with a null
			// Id.
			var failed = Hasher.HashRecords(new[] { noId, invalid, null }).ToList();
			Assert.All(failed, r => Assert.False(r.Success));
			Assert.Equal("Required record 'Id' is empty.", failed[0].Message);
			Assert.Equal("Required record 'Type' is not set to a valid value.", failed[1].Message);
			Assert.Null(failed[2].Id);
		}

		[Fact]
		public void ParallelHashingKeepsInputOrder()
		{
			var records = Enumerable.Range(0, 50).Select(i => Chat("r" + i)).ToList();
			var results = Hasher.HashRecordsParallel(records, 4).ToList();
			Assert.Equal(records.Select(r => r.Id), results.Select(r => r.Id));
			// Id is not part of the hashed string, so differing ids give the same digest.
			Assert.All(results, r => Assert.Equal("63d566e184fee6ff32143190cc836b87", r.Md5Hash));
		}
	}
}
