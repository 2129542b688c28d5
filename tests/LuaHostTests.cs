using System.Diagnostics;
using System.IO;
using Game.Logic;
using SLua;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>The Lua host on the started sample game: GameStart, ctx, NormalJson, callbacks, the server link.</summary>
	[Collection("Game")]
	public class LuaHostTests : IClassFixture<StartedGame>
	{
		readonly StartedGame game;
		readonly LuaState lua = GameContext.GetInstance().LuaState;

		public LuaHostTests(StartedGame game)
		{
			this.game = game;
		}

		[Fact]
		public void GameStart_CallsStartOnce_UpdateAndFixedUpdateEveryFrame()
		{
			foreach (GameObject go in Engine.Roots)
			{
				if (go.GetComponent<GameStart>() != null) Object.Destroy(go);
			}
			lua.doString("GameLuaStart = { s = 0, u = 0, f = 0 } "
				+ "function GameLuaStart:Start() self.s = self.s + 1 end "
				+ "function GameLuaStart:Update() self.u = self.u + 1 end "
				+ "function GameLuaStart:FixedUpdate() self.f = self.f + 1 end");
			new GameObject("GameStart").AddComponent<GameStart>();
			for (int i = 0; i < 3; i++) Engine.RunFrame();
			Assert.Equal("1 3 3", lua.doString("return GameLuaStart.s .. ' ' .. GameLuaStart.u .. ' ' .. GameLuaStart.f"));
		}

		[Fact]
		public void Lua_ReachesCtx_NormalJson_AndGarbageCollection()
		{
			Assert.Equal("tjj", lua.doString("return ctx.GameName"));
			Assert.Equal("900150983cd24fb0d6963f7d28e17f72", lua.doString("return ctx:GetMd5String('abc')"));
			Assert.Equal("1 x 2 3 nil", lua.doString(
				"local t = Game.Logic.NormalJson('{\"a\": 1, \"b\": [\"x\", 2, {\"c\": 3}]}').table "
				+ "return t.a .. ' ' .. t.b[1] .. ' ' .. t.b[2] .. ' ' .. t.b[3].c .. ' ' .. tostring(t.b[0])"));
			Assert.Equal(true, lua.doString("ctx:DoUnloadUnusedAssets() return true"));
		}

		[Fact]
		public void LuaCallbacks_PassedToCtxAndAssetManager_AreCalled()
		{
			game.Cdn.Files["/lua.txt"] = System.Text.Encoding.UTF8.GetBytes("from cdn");
			lua.doString("got = nil; ctx:GetRemoteTxtWithAlertTxt('" + game.Cdn.Url + "/lua.txt', function(t) got = t end, 1, '') "
				+ "Game.Asset.AssetManager.GetObject('Prefabs/UI/Main/MainPanel.prefab', 0, function(o) panel = o.name end)");
			Assert.Equal("from cdn", StartedGame.Wait(() => lua.doString("return got")));
			Assert.Equal("MainPanel", StartedGame.Wait(() => lua.doString("return panel")));
		}

		[Fact]
		public void LuaTableProxy_MissingTableOrFunction_IsLoggedNotThrown()
		{
			Assert.Null(new LuaTableProxy("NoSuchTable").CallMethod("Update"));
			Assert.Null(new LuaTableProxy("GameLuaStart").CallMethod("NoSuchFunction"));
		}

		[Fact]
		public void ServerLink_EchoesThroughTheStandInServer_AndReportsCloseAndRefusal()
		{
			Process server = Process.Start(new ProcessStartInfo("dotnet", "\"" + System.AppContext.BaseDirectory + "GameServer.dll\" 127.0.0.1 0")
			{
				RedirectStandardOutput = true,
			});
			string listening = server.StandardOutput.ReadLine();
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
			Assert.StartsWith("false ", (string)StartedGame.Wait(() => lua.doString("return connected")));
		}
	}
}
