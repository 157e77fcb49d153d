/*
 * Drives a tint mesh and the vehicle's shininess from the sToneArea zones. Each frame Update asks
 * every zone whether the camera and the player are inside and picks target view and actor states,
 * using Normal when none match. On a change it computes a target colour or shininess factor.
 * applyViewTone and applyCarTone then ease toward those targets over later frames until the
 * applied flags turn true. Car, wheel and driver materials are found lazily through
 * GamePlayControl and DriverRigMove and scaled through their _Intensity property.
 */
using System.Collections.Generic;
using UnityEngine;

public class sToneControl : MonoBehaviour
{
    /// <summary>
    /// Undefined starts all current and target fields, so the first Update registers a change
    /// unless a zone's own state is Undefined.
    /// </summary>
    public enum States
    {
        Normal,
        Bright,
        HalfTone,
        Dark,
        Undefined
    }
    private States lastState;
    public States CurrentViewState = States.Undefined;
    public States CurrentActorState = States.Undefined;
    public States TargetViewState = States.Undefined;
    public States TargetActorState = States.Undefined;
    /// <summary>
    /// A toneable flag turns false when a found material lacks _Intensity. For the car this stops
    /// applyCarTone; for the wheel and driver it stops repeated lookups.
    /// </summary>
    private bool carMatToneable = true, wheelMatToneable = true, hasDriver = true, driverMatToneable = true;

    public Color cNormal, cBright, cBurn, cHalfTone, cDark, cDarken;
    private Color cCurrent, cGrab, cTarget;

    public Transform myMesh;
    private bool appliedView = false, appliedCar = false;
    private int anyViewChanges = 0, anyActorChanges = 0;

    private float carSourceShininess, driverSourceShiniess;
    private float sFactor, sTarget;
    private Material myMat, carMat, wheelMat, driverMat;
    private List<sToneArea> Areas;
    private Rect viewRect;
    private Rect regionRect;

    #region “Options”
    #region “Select Shader”
    public Material toneShader;

    public Texture toneMask;
    #endregion “Select Shader”
    #endregion “Options”

    /// <summary>
    /// When set, zones no longer drive the actor state, which stays Normal, and the material
    /// lookups skip GamePlayControl, so no material is found.
    /// </summary>
    public bool passThru;



    /********************
     * Unity MonoBehaviour
     *********************/
    #region “Unity Functions”

    #region “Start ()”
    private void Start()
    {
        // Zones are gathered once here, so areas created after Start are never polled. With the
        // setting off, the mesh and this component are destroyed instead.
        if (gSys.Settings.sTone)
        {
            myMat = myMesh.renderer.sharedMaterial;
            myMesh.renderer.enabled = true;

            var specialAreas = FindObjectsOfType<sToneArea>();
            Areas = new List<sToneArea>();
            foreach (var each in specialAreas)
            {
                Areas.Add(each);
            }

            appliedView = false;
        }
        else
        {
            if (myMesh) { Destroy(myMesh.gameObject); }
            Destroy(this);
            enabled = false;
            return;
        }
    }
    #endregion “Start ()”

    #region “Update ()”
    private void Update()
    {
        // Resets world rotation each frame, so the tint mesh ignores any parent rotation.
        myMesh.rotation = Quaternion.identity;

        // Zones are checked in list order and a later match overwrites an earlier one, so among
        // overlapping zones the last match wins.
        foreach (var each in Areas)
        {
            if (each.ViewState)
            {
                TargetViewState = each.ZoneState;
                anyViewChanges++;
            }

            if (!passThru && each.ActorState)
            {
                TargetActorState = each.ZoneState;
                anyActorChanges++;
            }
        }

        if (anyViewChanges > 0) { anyViewChanges = 0; }
        else { TargetViewState = States.Normal; }

        if (anyActorChanges > 0) { anyActorChanges = 0; }
        else { TargetActorState = States.Normal; }

        // Check View State Change Event
        if (CurrentViewState != TargetViewState)
        {
            // Targets are recomputed only on a change, and clearing the applied flag restarts the
            // easing.
            CurrentViewState = TargetViewState;
            cTarget = getViewToneColor;
            appliedView = false;
        }

        // Check Actor State Change Event
        if (CurrentActorState != TargetActorState)
        {
            CurrentActorState = TargetActorState;
            sTarget = getActorShininess;
            appliedCar = false;
        }

        // View Color Tone
        if (!appliedView)
        {
            applyViewTone();
        }

        // Actor Shininess Inhance
        if (carMatToneable && !appliedCar)
        {
            applyCarTone();
        }
    }
    #endregion “Update ()”

    #endregion “Unity Functions”


    /***********
     * Functions
     ************/

    #region “Functions”
    #region “Color Tone”
    private void applyViewTone()
    {
        // Apply Color settings
        cCurrent = Color.Lerp(cCurrent, cTarget, Time.deltaTime * 2f);
        // Each frame closes deltaTime*2 of the remaining gap, about 3.3% at 60 fps, so the
        // approach slows near the target. appliedView turns true only once cCurrent compares equal
        // to cTarget.
        myMat.SetColor("_TintColor", cCurrent);

        // Fake apply state
        appliedView = (cCurrent == cTarget);
    }



    #region “getViewToneColor”
    private Color getViewToneColor
    {
        get
        {
            // Undefined falls back to cNormal.
            switch (TargetViewState)
            {
                case States.Bright:
                    return cBright;
                case States.Normal:
                    return cNormal;
                case States.HalfTone:
                    return cHalfTone;
                case States.Dark:
                    return cDark;
                default:
                    return cNormal;
            }
        }
    }
    #endregion "getViewToneColor"
    #endregion “Color Tone”

    #region “Actor Shininess”
    /// <summary>
    /// Eases sFactor by deltaTime*3 of the gap, then snaps within 0.025: 0.67 heading for 0.65
    /// lands exactly on 0.65, letting appliedCar turn true. Before a car material is found, a call
    /// only tries to fetch one, and no snap happens.
    /// </summary>
    private void applyCarTone()
    {
        // Apply Color settings
        sFactor = Mathf.Lerp(sFactor, sTarget, Time.deltaTime * 3f);

        // Set Target to Material
        if (carMat)
        {
            // Catch Rounding no finit
            sFactor = sFactor > sTarget && sFactor - 0.025f < sTarget || sFactor < sTarget && sFactor + 0.025f > sTarget ? sTarget : sFactor;

            // Referenced Material
            carMat.SetFloat("_Intensity", carSourceShininess * sFactor);

            // Wheel Material
            if (wheelMat)
            {
                wheelMat.SetFloat("_Intensity", 2f * sFactor);
            }
            else if (wheelMatToneable)
            {
                wheelMat = getWheelMaterial;
            }

            // Driver Material
            if (hasDriver)
            {
                if (driverMat)
                {
                    driverMat.SetFloat("_Intensity", driverSourceShiniess * sFactor);
                }
                else if (driverMatToneable)
                {
                    driverMat = getDriverMaterial;
                }
            }
        }
        else if (carMatToneable)
        {
            carMat = getCarMaterial;
        }
        appliedCar = (sFactor == sTarget);
    }



    #region “getActorShininess”
    private float getActorShininess
    {
        get
        {
            // Multiplies the car's source shininess, so Dark (0.65) with a source of 2 gives an
            // _Intensity of 1.3.
            switch (TargetActorState)
            {
                case States.Bright:
                    return 1.25f;
                case States.Normal:
                    return 1f;
                case States.HalfTone:
                    return 0.85f;
                case States.Dark:
                    return 0.65f;
                default:
                    return 1f;
            }
        }
    }
    #endregion "getActorShininess"

    #region “getCarMaterial”
    /// <summary>
    /// Returns null while any link in the chain is missing. Otherwise it also records whether the
    /// material has _Intensity and stores its base shininess.
    /// </summary>
    private Material getCarMaterial
    {
        get
        {
            GamePlayControl gampla = null;
            if (!passThru)
            {
                gampla = FindObjectOfType<GamePlayControl>();
            }

            if (gampla && gampla.pInfo && gampla.pInfo.CarMaterial)
            {
                carMatToneable = gampla.pInfo.CarMaterial.HasProperty("_Intensity");
                carSourceShininess = gampla.pInfo.Shininess;
                return gampla.pInfo.CarMaterial;
            }

            return null;
        }
    }
    #endregion "getCarMaterial"

    #region “getWheelMaterial”
    private Material getWheelMaterial
    {
        get
        {
            GamePlayControl gampla = null;
            if (!passThru)
            {
                gampla = FindObjectOfType<GamePlayControl>();
            }

            // Uses the shared material of the first axle's left wheel; an empty axle list or a
            // missing renderer gives null.
            if (gampla && gampla.pInfo && gampla.pInfo.vpSource && gampla.pInfo.vpSource.axles.Length > 0 &&
                gampla.pInfo.vpSource.axles[0].leftWheel &&
                gampla.pInfo.vpSource.axles[0].leftWheel.wheelTransform.renderer)
            {
                wheelMatToneable = gampla.pInfo.vpSource.axles[0].leftWheel.wheelTransform.renderer.sharedMaterial.HasProperty("_Intensity");
                return gampla.pInfo.vpSource.axles[0].leftWheel.wheelTransform.renderer.sharedMaterial;
            }

            return null;
        }
    }
    #endregion "getWheelMaterial"

    #region “getDriverMaterial”
    private Material getDriverMaterial
    {
        get
        {
            // After this runs, hasDriver holds gReg.IsMoto for the loaded car index, and a false
            // result stops later driver lookups and writes.
            hasDriver = gReg.IsMoto((CarName)gSys.LoadInfo.Car);
            GamePlayControl gampla = null;
            if (!passThru)
            {
                gampla = FindObjectOfType<GamePlayControl>();
            }

            if (gampla && gampla.pInfo && FindObjectOfType<DriverRigMove>())
            {
                driverMatToneable = FindObjectOfType<DriverRigMove>().DriverMat.HasProperty("_Intensity");
                driverSourceShiniess = FindObjectOfType<DriverRigMove>().ShininessDriver;
                return FindObjectOfType<DriverRigMove>().DriverMat;
            }

            return null;
        }
    }
    #endregion "getDriverMaterial"
    #endregion “Actor Shininess”
    #endregion “Functions”
}
