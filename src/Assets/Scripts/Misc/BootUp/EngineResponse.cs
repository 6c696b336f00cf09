/*
 * Simulates engine revs between 5000 and 9400 rpm from on/off accelerator and brake inputs.
 * Callers set the input states, and Update advances currentRPM at about the fixed timestep. It
 * uses either a flywheel integration (CalcRPM) or a road-speed integration (CalcTimeStep), chosen
 * by usingOldMaths. Readers take OutputLevel or convert revs to speed. Freeze stops the
 * integration until Reset restores the starting state.
 */
using UnityEngine;

public class EngineResponse : MonoBehaviour
{
	public const float kMinimumRPM = 5000f;

	public const float kMaximumRPM = 9400f;

	private const float kAngularVelocityToRPMConversion = 9.549296f;

	private const float scaling = 10f;

	public float sensitivityFactor = 0.2f;

	public float drivetrainEfficiency = 0.85f;

	public float dragCDA = 1f;

	public float wheelRadius = 0.31f;

	public float gearRatio = 3.5f;

	/// <summary>
	/// Fixed ratio used by the CalcRPM model in place of gearRatio. CalcSpeed, RPMFromMPH and
	/// Inertia pick between the two ratios by usingOldMaths, so conversions match the running
	/// model.
	/// </summary>
	private float oldMathsRatio = 3.5f;

	public float vehicleMass = 1650f;

	public float flyWheelInertia = 0.5f;

	private bool updating = true;

	/// <summary>
	/// Read only by CalcRPM, which multiplies engine torque by 1 + sensitivity.
	/// </summary>
	public float sensitivity;

	private bool accelerateInputActive;

	private bool brakeInputActive;

	public bool m_allowBraking;

	public float currentRPM;

	private float m_timeAcclerateInputActive;

	private float m_timeBrakeInputActive;

	public float accelerationTorqueBase = 450f;

	public float liftOffTorqueBase = 90f;

	private float m_deltaSinceLastUpdated;

	public bool usingOldMaths = true;

	private void Start()
	{
		Reset();
	}

	public void Reset()
	{
		updating = true;
		accelerateInputActive = false;
		brakeInputActive = false;
		currentRPM = 5000f;
		m_allowBraking = false;
	}

	/// <summary>
	/// Maps revs onto 0..1 across the working range, clamped at both ends; for example, 7200 rpm
	/// gives 2200 / 4400 = 0.5.
	/// </summary>
	public float LevelFromRPM(float rpm)
	{
		return Mathf.InverseLerp(5000f, 9400f, rpm);
	}

	public float RPMFromLevel(float level)
	{
		return Mathf.Lerp(5000f, 9400f, level);
	}

	public float OutputLevel
	{
		get
		{
			return LevelFromRPM(currentRPM);
		}
	}

	public void Freeze()
	{
		updating = false;
	}

	/// <summary>
	/// Returns zero while the input is off, and also on the frame it was switched on, because
	/// Time.time has not yet passed the recorded start.
	/// </summary>
	public float AcceleratorActivatedDuration()
	{
		if (accelerateInputActive && Time.time > m_timeAcclerateInputActive)
		{
			return Time.time - m_timeAcclerateInputActive;
		}
		return 0f;
	}

	public float BrakeActivatedDuration()
	{
		if (brakeInputActive && Time.time > m_timeBrakeInputActive)
		{
			return Time.time - m_timeBrakeInputActive;
		}
		return 0f;
	}

	/// <summary>
	/// The start time is recorded only on a false-to-true change, so repeated true calls keep the
	/// original start.
	/// </summary>
	public void SetAccelerateInputActive(bool _active)
	{
		if (accelerateInputActive != _active && _active)
		{
			m_timeAcclerateInputActive = Time.time;
		}
		accelerateInputActive = _active;
	}

	public void SetBrakeInputActive(bool _active)
	{
		if (brakeInputActive != _active && _active)
		{
			m_timeBrakeInputActive = Time.time;
		}
		brakeInputActive = _active;
	}

	private static float AngularVelocityToRPM(float angularVelocity)
	{
		return angularVelocity * 9.549296f;
	}

	private static float RPMToAngularVelocity(float rpm)
	{
		return rpm / 9.549296f;
	}

	private void FixedUpdate()
	{
	}

	private void Update()
	{
		// Skipped entirely while time is paused, which also keeps the division below from dividing
		// by zero.
		if (!(Time.timeScale == 0f))
		{
			// Dividing by timeScale turns scaled frame time back into real time, so slow motion
			// does not slow the revs.
			m_deltaSinceLastUpdated += Time.deltaTime / Time.timeScale;
			// Integrates once at least one fixed step of time has built up, passing the whole
			// accumulated time as one step, then clears it.
			if (updating && m_deltaSinceLastUpdated >= Time.fixedDeltaTime)
			{
				if (usingOldMaths)
				{
					currentRPM = CalcRPM(m_deltaSinceLastUpdated, currentRPM, accelerateInputActive);
				}
				else
				{
					currentRPM = CalcTimeStep(m_deltaSinceLastUpdated, currentRPM, accelerateInputActive);
				}
				m_deltaSinceLastUpdated = 0f;
			}
			else if (!updating)
			{
				m_deltaSinceLastUpdated = 0f;
			}
		}
	}

	/// <summary>
	/// Converts revs to road speed through the gear ratio and wheel size. It applies tractive force
	/// minus a speed-squared drag and a constant rolling term, against vehicle mass plus rotating
	/// mass, then turns the new speed back into clamped revs. Abs keeps a negative speed from
	/// giving negative revs.
	/// </summary>
	public float CalcTimeStep(float deltaTime, float currentRevs, bool isAccelerating)
	{
		float revsPerMetre = 1f / (6.284f * wheelRadius);
		float speed = currentRevs / (60f * gearRatio * revsPerMetre);
		float torque = 0f;
		torque = ((!isAccelerating) ? (0f - DeceleratingEngineTorque(currentRevs)) : AcceleratingEngineTorque(currentRevs));
		torque *= drivetrainEfficiency;
		float drivetrainMass = gearRatio * gearRatio * 0.51f / wheelRadius;
		float wheelMass = 6f / (wheelRadius * wheelRadius);
		float rotatingMass = wheelMass + drivetrainMass;
		float resistance = speed * speed * dragCDA * 0.5f * 1.2f + 0.01f * vehicleMass * 9.8f;
		float tractiveForce = torque * gearRatio / wheelRadius;
		float acceleration = (tractiveForce - resistance) / (vehicleMass + rotatingMass);
		acceleration *= 10f;
		speed += acceleration * deltaTime;
		float rpm = 60f * Mathf.Abs(speed) * gearRatio * revsPerMetre;
		return Mathf.Clamp(rpm, 5000f, 9400f);
	}

	/// <summary>
	/// Treats revs as flywheel speed: torque scaled by 1 + sensitivity, divided by Inertia, gives
	/// the angular acceleration. A drag step on the matching road speed, at the fixed ratio, then
	/// pulls revs down, and the result is clamped to the working range.
	/// </summary>
	public float CalcRPM(float deltaTime, float currentRevs, bool isAccelerating)
	{
		float torque = 0f;
		torque = ((!isAccelerating) ? (0f - DeceleratingEngineTorque(currentRevs)) : AcceleratingEngineTorque(currentRevs));
		torque *= drivetrainEfficiency;
		float scaledTorque = (1f + sensitivity) * torque;
		float angularVelocity = RPMToAngularVelocity(currentRevs);
		float angularAcceleration = scaledTorque / Inertia;
		angularAcceleration *= 10f;
		float newAngularVelocity = angularVelocity + angularAcceleration * deltaTime;
		float rpm = AngularVelocityToRPM(newAngularVelocity);
		// The drag step is skipped for a non-positive mass, which also avoids dividing by zero.
		if (vehicleMass > 0f)
		{
			float wheelCircumference = 6.284f * wheelRadius;
			float speed = rpm * wheelCircumference / (60f * oldMathsRatio);
			float dragForce = speed * speed * dragCDA * 0.5f * 1.225f;
			float deceleration = (0f - dragForce) / vehicleMass;
			deceleration *= 10f;
			rpm = (speed + deceleration * deltaTime) * 60f * oldMathsRatio / wheelCircumference;
		}
		return Mathf.Clamp(rpm, 5000f, 9400f);
	}

	/// <summary>
	/// With the default values, 5000 rpm gives 5000 / (60 × 3.5 × 0.513) ≈ 46.4 m/s, which
	/// CalcSpeedMPH turns into about 104 mph.
	/// </summary>
	public float CalcSpeed(float rpm)
	{
		float ratio = ((!usingOldMaths) ? gearRatio : oldMathsRatio);
		float revsPerMetre = 1f / (6.284f * wheelRadius);
		return rpm / (60f * ratio * revsPerMetre);
	}

	public float CalcSpeedMPH(float rpm)
	{
		return CalcSpeed(rpm) * 3.6f * 0.621371f;
	}

	/// <summary>
	/// Inverse of CalcSpeedMPH for the same model, with mph first converted to metres per second.
	/// </summary>
	public float RPMFromMPH(float mph)
	{
		float ratio = ((!usingOldMaths) ? gearRatio : oldMathsRatio);
		float metresPerSecond = mph / 2.2369354f;
		float revsPerMetre = 1f / (6.284f * wheelRadius);
		return metresPerSecond * (60f * ratio * revsPerMetre);
	}

	/// <summary>
	/// With the default values: 1650 × 0.31² / 3.5² + 0.5 ≈ 13.4.
	/// </summary>
	private float Inertia
	{
		get
		{
			float ratio = ((!usingOldMaths) ? gearRatio : oldMathsRatio);
			return vehicleMass * (wheelRadius * wheelRadius) / (ratio * ratio) + flyWheelInertia;
		}
	}

	/// <summary>
	/// Piecewise-linear torque curve: it rises from the base at 5000 rpm to base + 110 at 7200,
	/// then falls to base + 30 at 9400 and stays flat beyond. Below 5000 it scales toward zero.
	/// With base 450, 6100 rpm gives 505.
	/// </summary>
	private float AcceleratingEngineTorque(float currentRPM)
	{
		float lowTorque = 0f + accelerationTorqueBase;
		float peakTorque = 110f + accelerationTorqueBase;
		float highTorque = 30f + accelerationTorqueBase;
		if (currentRPM < 5000f)
		{
			return lowTorque * currentRPM / 5000f;
		}
		if (currentRPM < 7200f)
		{
			float t = Mathf.InverseLerp(5000f, 7200f, currentRPM);
			return Mathf.Lerp(lowTorque, peakTorque, t);
		}
		if (currentRPM < 9400f)
		{
			float t2 = Mathf.InverseLerp(7200f, 9400f, currentRPM);
			return Mathf.Lerp(peakTorque, highTorque, t2);
		}
		return highTorque;
	}

	/// <summary>
	/// Lift-off torque, returned positive and negated by the callers. It is proportional to revs
	/// below 6100, then rises linearly to base + 70 at 9400. With base 90, 7750 rpm gives 125.
	/// </summary>
	private float DeceleratingEngineTorque(float currentRPM)
	{
		float lowRPM = 6100f;
		float highRPM = 9400f;
		float lowTorque = 0f + liftOffTorqueBase;
		float highTorque = 70f + liftOffTorqueBase;
		float torque = 0f;
		if (currentRPM < lowRPM)
		{
			torque = lowTorque * currentRPM / lowRPM;
		}
		else if (currentRPM < highRPM)
		{
			float t = Mathf.InverseLerp(lowRPM, highRPM, currentRPM);
			torque = Mathf.Lerp(lowTorque, highTorque, t);
		}
		else
		{
			torque = highTorque;
		}
		// When braking is allowed, full engine braking applies only while the brake input is held
		// and is otherwise cut to a quarter; when braking is not allowed, the full value always
		// applies.
		if (m_allowBraking && !brakeInputActive)
		{
			torque *= 0.25f;
		}
		return torque;
	}
}
