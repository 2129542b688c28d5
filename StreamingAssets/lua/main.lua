-- Entry module: the start table that GameStart drives, and the server link's callbacks.
GameLuaStart = { frames = 0 }

function GameLuaStart:Start()
    print("GameLuaStart.Start " .. ctx.GameName .. " md5 " .. ctx:GetMd5String(ctx.GameName))
    ctx.LoadingPage:Show("Welcome to " .. ctx.GameName)
    Game.Asset.AssetManager.GetGameObject("Prefabs/UI/Main/MainPanel.prefab", 0, function(obj)
        print("loaded " .. (obj and obj.name or "nothing"))
    end)
    local link = Game.Logic.NormalJson(ctx.OtherInfoData).table
    if link and link.port then
        ctx.Socket:Connect(link.host, tonumber(link.port))
    end
end

function GameLuaStart:Update()
    self.frames = self.frames + 1
end

function GameLuaStart:FixedUpdate()
end

Connection = {}

function Connection:OnConnected(ok, reason)
    if ok then
        ctx.Socket:Send("hello from " .. ctx.GameName)
    else
        print("server link failed: " .. tostring(reason))
    end
end

function Connection:OnMessage(body)
    print("server says: " .. body)
end

function Connection:OnClosed(reason)
    print("server link closed: " .. tostring(reason))
end
