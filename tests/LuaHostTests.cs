/*
 * Runs Lua chunks on the started sample game's Lua state and checks what they return. It covers
 * calls through ctx, JSON turned into Lua tables, the hot-swap script from the CDN, device calls
 * through Engine.JavaMethods and a socket link to a separate server process. The class fixture
 * starts the game once, though no test takes it as an argument.
 */
using System.Diagnostics;
using Game.Logic;
using SLua;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The Lua host on the started sample game: ctx, NormalJson, the hot-swap script, the device bridge, the server link.</summary>
	[Collection("Game")]
	public class LuaHostTests : IClassFixture<StartedGame>
	{
		readonly LuaState lua = GameContext.GetInstance().LuaState;

		[Fact]
		public void Lua_ReachesCtx_NormalJson_AndGarbageCollection()
		{
			// The standard MD5 of 'abc' in lowercase hex.
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", lua.doString("return ctx:GetMd5String('abc')"));
			// Arrays become 1-based Lua tables, so t.b[1] is the first element and t.b[0] is nil.
			Assert.Equal("1 x 2 3 nil", lua.doString(
				"local t = Game.Logic.NormalJson('{\"a\": 1, \"b\": [\"x\", 2, {\"c\": 3}]}').table "
				+ "return t.a .. ' ' .. t.b[1] .. ' ' .. t.b[2] .. ' ' .. t.b[3].c .. ' ' .. tostring(t.b[0])"));
			// JSON null becomes nil in objects and arrays alike, and 12345678901, beyond the
			// 32-bit range, comes back whole.
			Assert.Equal("nil 1.5 true 12345678901 nil false", lua.doString(
				"local t = Game.Logic.NormalJson('{\"n\": null, \"d\": 1.5, \"t\": true, \"l\": 12345678901, \"b\": [null, false]}').table "
				+ "return tostring(t.n) .. ' ' .. t.d .. ' ' .. tostring(t.t) .. ' ' .. t.l .. ' ' .. tostring(t.b[1]) .. ' ' .. tostring(t.b[2])"));
			Assert.Equal(true, lua.doString("ctx:DoUnloadUnusedAssets() return true"));
		}

		[Fact]
		public void HotswapScript_RunsAfterTheScripts()
		{
			Assert.Equal(true, lua.doString("return hotswapped"));
		}

		[Fact]
		public void DeviceBridge_SdkCallsReachTheDevice_LocalChannelFromLaunchConfig_NetworkTypeFallsBackToWifi()
		{
			Engine.JavaMethods["SdkCallFunc"] = a => "device got " + a[0];
			Assert.Equal("device got {\"funname\":\"Share\",\"args\":\"x\"}", lua.doString("return ctx:SdkCallFunc('Share', 'x')"));
			// Answered from the launch config's value that the fixture inserted, not by the device
			// method set above.
			Assert.Equal("qa-local-7", lua.doString("return ctx:SdkCallFunc('LocalPlatformChannleId', '')"));
			Engine.JavaMethods.Remove("GetNetworkType");
			// With no device method to ask, the network type falls back to WIFI.
			Assert.Equal("WIFI", GameContext.GetInstance().GetNetworkType());
		}

		[Fact]
		public void ServerLink_EchoesThroughTheStandInServer_AndReportsCloseAndRefusal()
		{
			Process server = Process.Start(new ProcessStartInfo("dotnet", "\"" + System.AppContext.BaseDirectory + "GameServer.dll\" 127.0.0.1 0")
			{
				RedirectStandardOutput = true,
			});
			string listening = server.StandardOutput.ReadLine();
			// The server's first line ends with its port after the last colon; port 0 let it pick
			// a free one.
			int port = int.Parse(listening.Substring(listening.LastIndexOf(':') + 1));
			lua.doString("Connection = {} "
				+ "function Connection:OnConnected(ok, reason) connected = tostring(ok) .. ' ' .. tostring(reason) if ok then ctx.Socket:Send('ping') end end "
				+ "function Connection:OnMessage(body) echo = body end "
				+ "function Connection:OnClosed(reason) closed = reason end "
				+ "ctx.Socket:Connect('127.0.0.1', " + port + ")");
			Assert.Equal("ping", StartedGame.Wait(() => lua.doString("return echo")));

			server.Kill();
			server.WaitForExit();
			Assert.NotNull(StartedGame.Wait(() => lua.doString("return closed")));

			lua.doString("connected = nil ctx.Socket:Connect('127.0.0.1', " + port + ")");
			// The server is gone, so the new connect reports false followed by a reason.
			Assert.StartsWith("false ", (string)StartedGame.Wait(() => lua.doString("return connected")));
		}
	}
}
