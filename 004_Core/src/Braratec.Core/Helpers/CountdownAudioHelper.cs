using Braratec.Core.Extensions;
using Braratec.Core.Models;
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Media.Audio;

namespace Braratec.Core.Helpers
{
    /// <summary>
    /// Plays a countdown sound through an AudioGraph whose graph, nodes and ready flag are static
    /// and shared by all callers. Init builds the graph and a device output node once, then loads
    /// the sound file as a file input node connected to that output. PlayAudio rewinds the input
    /// and starts the graph. When the graph or output node cannot be created, Init returns early
    /// and PlayAudio does nothing, since no input node exists.
    /// </summary>
    public class CountdownAudioHelper
    {
        private static AudioGraph _audioGraph;
        private static AudioFileInputNode _fileInputNode;
        private static AudioDeviceOutputNode _deviceOutputNode;
        /// <summary>
        /// True only once both the graph and the output node exist; it stays false after a failed
        /// attempt, so the next Init tries again.
        /// </summary>
        private static bool isInitialized = false;

        public static bool IsPlayEnd { get; set; } = false;
        private static async Task InitializeAudioGraph()
        {
            // Asks for about 1024 samples per quantum; the graph uses the closest size it
            // supports.
            var result = await AudioGraph.CreateAsync(new AudioGraphSettings(Windows.Media.Render.AudioRenderCategory.Media)
            {
                QuantumSizeSelectionMode = QuantumSizeSelectionMode.ClosestToDesired,
                DesiredSamplesPerQuantum = 1024
            });
            LogExtension.Log(result.Status.ToString(), LogType.Warning);
            if (result.Status == AudioGraphCreationStatus.Success)
            {
                _audioGraph = result.Graph;

                var deviceOutputResult = await _audioGraph.CreateDeviceOutputNodeAsync();
                if (deviceOutputResult.Status == AudioDeviceNodeCreationStatus.Success)
                {
                    _deviceOutputNode = deviceOutputResult.DeviceOutputNode;
                }
                isInitialized = _deviceOutputNode != null;
            }
            return;
        }

        public static async Task Init()
        {
            if (!isInitialized)
            {
                await InitializeAudioGraph();
                if (!isInitialized) return;
            }
            var fileResult = await Windows.Storage.StorageFile.GetFileFromPathAsync(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "lastertime1.mp3"));

            // Create AudioFileInputNode
            var nodeResult = await _audioGraph.CreateFileInputNodeAsync(fileResult);
            if (nodeResult.Status == AudioFileNodeCreationStatus.Success)
            {
                _fileInputNode = nodeResult.FileInputNode;
                _fileInputNode.AddOutgoingConnection(_deviceOutputNode);
                try
                {
                    // Errors from this first rewind are ignored; PlayAudio seeks to zero again
                    // before each start.
                    _fileInputNode.Seek(TimeSpan.Zero);
                }
                catch { }
            }
        }
        public static void PlayAudio()
        {
            // Nothing plays until Init has created the input node.
            if (_fileInputNode == null) return;
            _fileInputNode.Seek(TimeSpan.Zero);
            _audioGraph.Start();
        }
    }
}
