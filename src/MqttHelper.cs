using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using UnityEngine;

/// <summary>
/// Receives the content as JSON on ContentTopic and hands it to GroupCtrl on the main thread.
/// </summary>
public class MqttHelper : MonoBehaviour
{
    public static MqttHelper instance;
    public string BrokerHost = "localhost";
    public int BrokerPort = 1883;
    public string ContentTopic = "kiosk/content";
    public ContentList list;
    IMqttClient client;
    string message;

    async void Start()
    {
        instance = this;
        client = new MqttClientFactory().CreateMqttClient();
        // The client's thread only hands the text over; Update reads it.
        client.ApplicationMessageReceivedAsync += e =>
        {
            message = e.ApplicationMessage.ConvertPayloadToString();
            return Task.CompletedTask;
        };
        await client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer(BrokerHost, BrokerPort).Build());
        await client.SubscribeAsync(ContentTopic);
    }

    void Update()
    {
        // Content that arrives while a load runs waits for it to end; the load reads the list.
        if (GroupCtrl.instance.JsonLoading)
            return;
        string text = Interlocked.Exchange(ref message, null);
        if (text != null)
        {
            list = JsonUtility.FromJson<ContentList>(text);
            GroupCtrl.instance.Startinitialization();
        }
    }
}

[System.Serializable]
public class ContentList
{
    public string Title;
    public List<ContentData> Datas;
}
[System.Serializable]
public class ContentData
{
    public string Main;
    public List<ContentMedia> medias;
}
[System.Serializable]
public class ContentMedia
{
    public string title;
    public string thumbnail;
    public string url;
}
