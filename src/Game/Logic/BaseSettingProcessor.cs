/*
 * Makes sure the base setting JSON exists under LocalResPath, then fires the end event. If the
 * file is already there it fires at once. Otherwise it asks for the file from streaming assets,
 * with OnCompleted for a normal load and GetBytesFromAB for bytes cut from a packed archive. Both
 * routes XOR-decode content that lacks the apk_version pattern and pass plain bytes to
 * WriteBaseSettingToLocal. Add listeners with AddEndEvent before calling Deal, because the
 * existing-file path fires synchronously.
 */
using System;
using System.IO;
using System.Text;
using UnityEngine;

namespace Game.Logic
{
public class BaseSettingProcessor : IProcessor
{
    Action endEvent;

    GameContext ctx = null;

    public BaseSettingProcessor(GameContext ctx)
    {
        this.ctx = ctx;
    }

    public void Deal()
    {
        string filePath = ctx.LocalResPath + "/" + CompressHelper.GetBaseSettingJson;
        if (File.Exists(filePath))
        {
            Fire();
        }
        else
        {
            LoadTask task = LoadTask.CreateTaskCalRoot(CompressHelper.GetBaseSettingJson, OnCompleted, FailureCallback);
            task.GetLoadTaskWithBytesFromABCallback = GetBytesFromAB;
			task.useRandom = false;
            ctx.LoaderManager.LoadFromStreaming(task);
        }
    }

    /// <summary>
    /// A setting that can't be loaded is not copied; the chain goes on, and ReadBaseSetting
    /// loads it again from streaming assets.
    /// </summary>
    void FailureCallback(LoadTask obj)
    {
        obj.www.Dispose();
        Fire();
    }

    void GetBytesFromAB(LoadTask task)
    {
        if (task.bytesFromAB != null)
        {
            string jsonStr = Encoding.UTF8.GetString(task.bytesFromAB);
            byte[] bytes = task.bytesFromAB;
            // Content that already matches apk_version is taken as plain text. Anything else is
            // XOR-decoded with the key and re-encoded, so only plain text reaches the disk.
            if (!CSPreLoadConfig.apkPattern.IsMatch(jsonStr))
            {
                jsonStr = CSPreLoadConfig.DeCode(task.bytesFromAB, CompressHelper.GetKeyStr);
                bytes = Encoding.UTF8.GetBytes(jsonStr);
            }
            WriteBaseSettingToLocal(bytes);
        }
        else
        {
            // A null archive slice writes nothing but still fires, so the processor chain goes on.
            Fire();
        }
    }

    void OnCompleted(LoadTask task)
    {
        byte[] bytes = task.www.bytes;
        string jsonStr = task.www.text;
        if (!CSPreLoadConfig.apkPattern.IsMatch(jsonStr))
        {
            jsonStr = CSPreLoadConfig.DeCode(bytes, CompressHelper.GetKeyStr);
            bytes = Encoding.UTF8.GetBytes(jsonStr);
        }
        task.www.Dispose();
        WriteBaseSettingToLocal(bytes);
    }

    private void WriteBaseSettingToLocal(byte[] bytes)
    {
		// When IsVerifyForCS is set nothing is written, but completion still fires.
		if (!GameContext.IsVerifyForCS)
		{
			string filePath = ctx.LocalResPath + "/" + CompressHelper.GetBaseSettingJson;
			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			File.WriteAllBytes(filePath, bytes);
		}
        Fire();
    }

    public void AddEndEvent(Action action)
    {
        endEvent += action;
    }

    void Fire()
    {
        if (endEvent != null) endEvent();
    }
}
}
