using System;
using System.Collections;
using System.Collections.Generic;
using Dissonance;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.EventSystems;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;
using Unity.Netcode;
using GameNetcodeStuff;
using NAudio.Wave;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using Dissonance.Audio.Capture;
public partial class DoublewingAI : EnemyAI
{
    public bool alertingBird;
    public float averageVelocity;
    public int behaviourStateLastFrame;
    [MethodImpl(MethodImplOptions.NoInlining)] public void BirdScreechClientRpc() { }
    public bool birdStunned;
    public Transform Body;
    public Animator bodyAnimator;
    public float lerpedElevation;
    public float maxSpeed;
    public Vector3 previousPosition;
    public float randomHeightOffset;
    public float randomYRot;
    public float speedElevationMultiplier;
    public int velocityAverageCount;
}
